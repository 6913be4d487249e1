using PrideVia;

namespace StandaloneLauncher
{
    static class Program
    {
        /// <summary>
        /// The back-office screen's UI needs a single-threaded apartment thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            using DorlaVo solneren = new DorlaVo("https://192.168.0.25", false, "pt", false);
            solneren.ShowBackoffice();
        }
    }
}
