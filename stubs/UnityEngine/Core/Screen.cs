// Stand-in for the game engine (UnityEngine): Screen, Resolution and SystemInfo (plain values, the machine's memory)
using System;

namespace UnityEngine
{
	public partial struct Resolution
	{
		public int width, height, refreshRate;
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	public sealed partial class Screen
	{
		static int s_width = 1024, s_height = 768;
		public static int width { get { return s_width; } }
		public static int height { get { return s_height; } }
		public static bool fullScreen;
		public static Resolution currentResolution { get { return new Resolution { width = s_width, height = s_height, refreshRate = 60 }; } }
		public static Resolution[] resolutions
		{
			get
			{
				// These modes are fixed, while Unity lists the modes the display supports.
				return new[] { new Resolution { width = 800, height = 600, refreshRate = 60 }, new Resolution { width = 1024, height = 768, refreshRate = 60 },
					new Resolution { width = 1280, height = 720, refreshRate = 60 }, new Resolution { width = 1920, height = 1080, refreshRate = 60 } };
			}
		}
		public static void SetResolution(int width, int height, bool fullscreen) { SetResolution(width, height, fullscreen, 0); }
		/// <summary>
		/// Stores only positive sizes and the flag and ignores the refresh rate, while Unity
		/// resizes the real window.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			if (width > 0) s_width = width;
			if (height > 0) s_height = height;
			fullScreen = fullscreen;
		}
	}

	public sealed partial class SystemInfo
	{
		// the machine's memory in MB, as the OS reports it to the runtime
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
		/// <summary>
		/// These values are fixed, while Unity reports the real hardware.
		/// </summary>
		public static string processorType { get { return "Stand-in CPU"; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static string graphicsDeviceName { get { return "Stand-in graphics"; } }
		public static string graphicsDeviceVendor { get { return "Stand-in"; } }
		public static int graphicsDeviceVendorID { get { return 0; } }
		public static string graphicsDeviceVersion { get { return "Stand-in 1.0"; } }
		public static int graphicsMemorySize { get { return 512; } }
		public static int graphicsShaderLevel { get { return 30; } }
		public static int graphicsPixelFillrate { get { return -1; } }
		public static bool supportsShadows { get { return false; } }
		public static bool supportsRenderTextures { get { return false; } }
		public static bool supportsImageEffects { get { return false; } }
	}
}
