namespace SolteNor
{
    /// <summary>
    /// Docked drawer status
    /// </summary>
    internal static class DeviceStatus
    {
        internal enum OpenStates
        {
            Closed = 0,
            Open = 1
        }

        internal enum WeighingState
        {
            Weighing = 0,
            NotWeighing = 1
        }

        /// <summary>
        /// Compared as integers against the OpenStates and WeighingState values rather than as the
        /// enums.
        /// </summary>
        static internal int IsOpen;         /// Status - open/closed
        static internal int IsWeighing;     /// Status - weighing/not weighing
        static internal int IsConnected;    /// Status - 1 connected, 0 disconnected

        static internal string CurrentState = "";

        static internal int SecondsOpen;    /// Number of seconds that drawer has been open

        static internal int TillValueInPence;
        static internal int DiscrepancyValueInPence;

        /// <summary>
        /// All four arrays are indexed by compartment and sized 15 to match the denomination
        /// tables.
        /// </summary>
        static internal int[] TillCounts = new int[15];
        static internal int[] CupWeights = new int[15];
        static internal double[] FactoredWeights = new double[15];
        static internal int[] GramWeights = new int[15];

        static internal int DataInterfaceType = 0;

        /// <summary>
        /// Loop a number of times waiting for drawer to be in performing drawer operation or not 
        /// expected state
        /// </summary>
        /// <param name="open"></param>
        /// <param name="weighing"></param>
        /// <returns></returns>
        static internal int WaitForDrawerState(int open, int weighing)
        {
            // The loop sleeps between checks, giving the listener thread time to set the state
            // before all 50 attempts are used.
            int attempts = 50;
            int success = 0;
            
            for (int x = 0; x < attempts; x++)
            {
                Helpers.Logging.Write("WaitForDrawerState attempt " + x + " of " + attempts);
                if (DeviceStatus.IsOpen == open && DeviceStatus.IsWeighing == weighing)
                {
                    // Setting x is redundant with the break that follows.
                    x = 99;
                    success = 1;
                    Helpers.Logging.Write("Drawer State reached");
                    break;
                }
                System.Threading.Thread.Sleep(100);
            }

            Helpers.Logging.Write("Waitfordrawerstate returning " + success);
            // Returns 1 when both values matched, otherwise 0.
            return success;
        }
    }
}
