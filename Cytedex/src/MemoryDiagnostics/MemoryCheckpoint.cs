/*
 * Pairs a text label with a memory usage figure; only code in the same assembly can create one,
 * and both values are read-only afterwards.
 */
namespace MemoryDiagnostics
{
    public class MemoryCheckpoint
    {
        internal MemoryCheckpoint(string text, long memoryUsage)
        {
            this.Text = text;
            this.MemoryUsage = memoryUsage;
        }

        public string Text { get; private set; }
        public long MemoryUsage { get; private set; }
    }
}
