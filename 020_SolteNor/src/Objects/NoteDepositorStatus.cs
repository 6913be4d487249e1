/*
 * Holds a shared running value and a fixed array of fifteen counts, all zero at start.
 */
namespace SolteNor.Objects
{
    static class NoteDepositorStatus
    {
        public static int CurrentValue = 0;
        public static int[] CurrentCount = new int[15];
    }
}
