using System.Collections.Generic;

namespace UIDefines
{
	public class UIBaseComponentSorter : IComparer<UIBaseComponent>
	{
		int IComparer<UIBaseComponent>.Compare(UIBaseComponent ui1, UIBaseComponent ui2)
		{
			// Higher depth first
			int result = ui2.Depth.CompareTo(ui1.Depth);

			if(result == 0)
			{
				// Then by opening time, when both are known
				if(ui1.OpenTimeStamp != 0.0f && ui2.OpenTimeStamp != 0.0f)
				{
					result = ui1.OpenTimeStamp.CompareTo(ui2.OpenTimeStamp);
				}

				// Then by name
				if(result == 0)
				{
					// The name comparison keeps the order stable when depth and open time tie.
					result = ui1.name.CompareTo(ui2.name);
				}
			}

			return result;
		}
	}
}
