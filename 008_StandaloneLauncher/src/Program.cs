using PrideVia;

namespace StandaloneLauncher
{
    static class Program
    {
        /// <summary>
        /// The back-office screen's UI needs a single-threaded apartment thread. The device's base URL is the first
        /// argument, https://192.168.0.25 when none is given.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            using DorlaVo solneren = new DorlaVo(args.Length > 0 ? args[0] : "https://192.168.0.25", false, "pt", false);
            solneren.ShowBackoffice();
        }
    }
}
