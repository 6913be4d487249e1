using Xunit;

namespace Tests.Net48.MyPos
{
    /// <summary>
    /// The myPOS wrapper (COM) over the SDK stand-in's terminal.
    /// </summary>
    public class MyPOSTests
    {
        [Fact]
        public void APurchaseOnTheTerminalGivesItsReceipt()
        {
            var pos = new ZSmyPOSLibrary.MyPOS();
            Assert.True(pos.Connect(5, out string error), error);
            Assert.True(pos.GetStatus(out string status));
            Assert.Equal("INITIALIZED", status);
            Assert.True(pos.Purchase(1250, out string receipt, out error));
            Assert.Equal("APPROVED", error);
            Assert.Contains("12.5 EURO", receipt);
            Assert.Contains("TERMINAL ID:            TERM0005", receipt);
            Assert.Contains("STAN:" + "000001".PadLeft(27), receipt);
            // A purchase of nothing is refused by the terminal.
            Assert.False(pos.Purchase(0, out receipt, out error));
            Assert.Equal("FAILED", error);
        }
    }
}
