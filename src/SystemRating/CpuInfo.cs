/*
 * Holds a CPU's core count and clock frequency with its unit; ToString prints only frequency then
 * unit, so 2.4 and Ghz give "2.4Ghz".
 */
namespace SystemRating
{
    public struct CpuInfo
    {
        
        public CpuInfo (float freq, int numCores, CpuFreqUnit unit)
        {
            frequency = freq;
            cores = numCores;
            frequencyUnit = unit;
        }

        public float frequency;
        public int cores;

        public CpuFreqUnit frequencyUnit;

        public override string ToString ()
        {
            return string.Empty + frequency + frequencyUnit;
        }
    }
}
