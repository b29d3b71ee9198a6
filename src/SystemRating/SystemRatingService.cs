using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

//A Service to grade the ability of a players client to running the game,
//giving a graded value based on hardware configuration.
namespace SystemRating
{
	public class SystemRatingService
	{
		
		public SystemRatingService ()
		{
		}
		
        #region rating id generation

        /// <summary>
        /// Weights give each rating its own decimal digit, so every rating must stay in 0..9 for
        /// the code to decode.
        /// </summary>
        private const int CPU_COUNT_OFFSET = 100000;
        private const int CPU_FREQ_OFFSET = 10000;
        private const int SYS_MEMORY_OFFSET = 1000;
        private const int VID_MEMORY_OFFSET = 100;
        private const int VID_SHADER_OFFSET = 10;
        private const int VID_MAKER_OFFSET = 1; 

        /// <summary>
        /// Generates a number from the device's hardware info, and perform ratings.
        /// </summary>
        /// <returns>A graded number based on our hardware criteria.</returns>
        public static int GenerateRatingId()
        {
            CpuInfo cpuInfo = GetCpuInfo();

            return GenerateRatingId
                (
                    RateProcessorCount(cpuInfo),

                    RateProcessorFrequency(cpuInfo),

                    RateSystemMemory(SystemInfo.systemMemorySize),

                    RateVideoMemory(SystemInfo.graphicsMemorySize),

                    RateShaderModel(SystemInfo.graphicsShaderLevel),

                    RateVideoManufacturer(SystemInfo.graphicsDeviceVendorID)
                );
        }

        /// <summary>
        /// Generate a graded id based on hardware criteria.
        /// </summary>
        /// <returns>A graded number based on our hardware criteria.</returns>
        /// <param name="cpuCount">Cpu count rating.</param>
        /// <param name="cpuFreq">Cpu frequency rating.</param>
        /// <param name="systemMem">System memory rating.</param>
        /// <param name="vidMem">Video memory rating.</param>
        /// <param name="shaderModel">Shader model rating.</param>
        /// <param name="graphicsMaker">Graphics maker rating.</param>
        public static int GenerateRatingId
        (
              Rating           cpuCount
            , Rating           cpuFreq
            , Rating           systemMem
            , Rating           vidMem
            , Rating           shaderModel
            , Rating           graphicsMaker
        )
        {
            // Example: ratings 4,3,4,2,3,1 give 400000+30000+4000+200+30+1 = 434231.
            return 
                CPU_COUNT_OFFSET * (int)cpuCount +
                CPU_FREQ_OFFSET * (int)cpuFreq + 
                SYS_MEMORY_OFFSET * (int)systemMem +
                VID_MEMORY_OFFSET * (int)vidMem +
                VID_SHADER_OFFSET * (int)shaderModel +
                VID_MAKER_OFFSET * (int)graphicsMaker;
        }

        /// <summary>
        /// Finds the lowest of the given ratings.
        /// </summary>
        public static Rating GetLowestRating(params Rating[] ratings)
        {
            // An empty argument list counts as the worst case rather than throwing.
            if (ratings.Length == 0)
            {
                return Rating.BELOW_MIN;
            }
            
            Rating lowest = ratings[0];

            for (int i = 1; i < ratings.Length; ++i)
            {
                // Compares enum values, so the order is BELOW_MIN < MAYBE_MIN < MEETS_MIN <
                // RECOMMENDED.
                if (lowest > ratings[i])
                {
                    lowest = ratings[i];
                }
            }

            return lowest;
        }

        #endregion

        #region CPU performance ratings

        /// <summary>
        /// Gets the processor count. Determine the Rating that the running cpu gets.
        /// </summary>
        /// <returns>The processor count.</returns>
        /// <param name="info">Info.</param>
        public static Rating RateProcessorCount(CpuInfo info)
        {
            return NumericRating(info.cores, RatingCriteria.CPU_MIN.cores, RatingCriteria.CPU_REC.cores);
        }
		
        /// <summary>
        /// Gets the processor frequency. Determine the Rating that the running cpu gets.
        /// </summary>
        /// <returns>The processor frequency.</returns>
        /// <param name="info">Info.</param>
        public static Rating RateProcessorFrequency(CpuInfo info)
		{
            // An unreadable or MHz frequency always rates BELOW_MIN.
            if (info.frequencyUnit != CpuFreqUnit.Ghz)
            {
                return Rating.BELOW_MIN;
            }

            // With more than the minimum core count the CPU is judged against the recommended
            // frequency, otherwise against the minimum frequency.
            if (info.cores > RatingCriteria.CPU_MIN.cores)
            {
                return info.frequency >= RatingCriteria.CPU_REC.frequency ? Rating.RECOMMENDED : Rating.MEETS_MIN;
            }
            else
            {
                return info.frequency >= RatingCriteria.CPU_MIN.frequency ? Rating.MEETS_MIN : Rating.BELOW_MIN;
            }

		}
	
		#endregion

		#region System Memory Ratings

        /// <summary>
        /// Gets the memory rating. Determine the Rating that the running sys mmeory gets.
        /// </summary>
        /// <returns>The rating.</returns>
        /// <param name="memory">Memory.</param>
		public static Rating RateSystemMemory(int memory)
		{
            return NumericRating(memory, RatingCriteria.SYS_MEMORY_MIN, RatingCriteria.SYS_MEMORY_REC);
		}
		
		#endregion

		#region Video Memory Ratings

        /// <summary>
        /// Gets the memory rating. Determine the Rating that the running video mmeory gets.
        /// </summary>
        /// <returns>The memory rating.</returns>
        /// <param name="memory">Memory.</param>
		public static Rating RateVideoMemory(int memory)
		{
            return NumericRating(memory, RatingCriteria.VID_MEMORY_MIN, RatingCriteria.VID_MEMORY_REC);
		}
		
        /// <summary>
        /// Gets the shader rating. Determine the Rating that the running shader level gets.
        /// </summary>
        /// <returns>The shader rating.</returns>
        /// <param name="model">Shader model.</param>
        public static Rating RateShaderModel(int model)
        {
            return NumericRating(model, RatingCriteria.SHADER_MIN, RatingCriteria.SHADER_REC);
        }

        public static Rating RateVideoManufacturer(int manufacturerId)
        {
            // An Intel vendor id rates BELOW_MIN; every other vendor gets only MAYBE_MIN, never
            // MEETS_MIN or RECOMMENDED.
            for (int i = 0; i < RatingCriteria.INTEL_VENDOR_IDS.Length; ++i)
            {
                if (manufacturerId == RatingCriteria.INTEL_VENDOR_IDS[i])
                {
                    return Rating.BELOW_MIN;
                }
            }

            return Rating.MAYBE_MIN;
        }

        /// <summary>
        /// Determines the rating given a numeric value.
        /// </summary>
        private static Rating NumericRating(int value, int min, int recommended)
        {
            // The minimum is inclusive: value == min meets it, value == recommended is
            // recommended.
            if (value < min)
            {
                return Rating.BELOW_MIN;
            }
            if (value < recommended)
            {
                return Rating.MEETS_MIN;
            }

            return Rating.RECOMMENDED;
        }
        
        #endregion

        /// <summary>
        /// Gets the cpu frequency.
        /// </summary>
        /// <returns>The cpu frequency.</returns>
        public static CpuInfo GetCpuInfo()
        { 
            string cpuType = UnityEngine.SystemInfo.processorType;
            int cpuCount = UnityEngine.SystemInfo.processorCount;

            // Parses the frequency from the processor name text, e.g. "2.40GHz" gives 2.4 and unit
            // Ghz.
            Match match = cpuRegex.Match(cpuType);
            if (!match.Success)
            {
                UnityEngine.Debug.Log("Could not read CPU Frequency");
                // Frequency 0 with unit Unknown marks a failed read; the core count is still kept.
                return new CpuInfo(0, cpuCount, CpuFreqUnit.Unknown);
            }
            GroupCollection groupCollection = match.Groups;

            float number = 0.0f;
            // The invariant culture keeps "2.4" parsing the same on machines that use a comma for
            // decimals.
            if (!float.TryParse(groupCollection[1].Captures[0].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                UnityEngine.Debug.Log("Could not read CPU Frequency");
                return new CpuInfo(0, cpuCount, CpuFreqUnit.Unknown);
            }

            string unitType = groupCollection[2].Captures[0].ToString();
            
            //Extend to further units if need be.
            //MHz,GHz
            CpuFreqUnit unit = unitType.ToLower().Contains("g") ? CpuFreqUnit.Ghz : CpuFreqUnit.Mhz;

            if (unit == CpuFreqUnit.Mhz)
            {
                // MHz values are divided by 10, not converted to GHz, and the unit stays Mhz, so
                // this value is never rated by frequency.
                number /= 10f;
            }

            return new CpuInfo(number, cpuCount, unit);
        }

        //This is painful to look at for sure ...
        static Regex cpuRegex = new Regex("([\\d]+\\.*[\\d]*)([gm])hz", RegexOptions.IgnoreCase);
	}
}
