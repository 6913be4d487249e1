/*
 * Shared static counters: one current value and fifteen zero-initialised counts.
 */
namespace SolteNor.Objects
{
    internal static class NoteDepositorStatus
    {
        public static int CurrentValue = 0;
        public static int[] CurrentCount = new int[15];
    }
}
