/*
 * Holds the minimum and recommended thresholds that hardware values are compared against: memory
 * in MB, shader levels, CPU frequency and cores, and a vendor ID list.
 */
namespace SystemRating
{
    public static class RatingCriteria
    {
        //Interpreted in MB

        public const int SYS_MEMORY_MIN = 1024;
        public const int SYS_MEMORY_REC = 2048;

        //256  Minimum 512  Recommended

        public const int VID_MEMORY_MIN = 256;
        public const int VID_MEMORY_REC = 512;

        public const int SHADER_MIN = 10;
        public const int SHADER_REC = 30;

        public static CpuInfo CPU_MIN = new CpuInfo(2.4f, 1, CpuFreqUnit.Ghz);
        /// <summary>
        /// The frequency is lower than CPU_MIN's because the recommended check applies only to CPUs
        /// with more cores than CPU_MIN.cores.
        /// </summary>
        public static CpuInfo CPU_REC = new CpuInfo(2.0f, 2, CpuFreqUnit.Ghz);

        public static int[] INTEL_VENDOR_IDS = new int[] { 32902, 32903 };
    }
}
