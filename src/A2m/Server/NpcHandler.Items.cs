/*
 * Builds a Vendor from its data and the item handler, leaving it null when no data came.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	public partial class NpcHandler
	{
		partial void ReadVendor(IDictionary d, ref Vendor vendor)
		{
			if (d != null)
			{
				vendor = new Vendor(d, _items);
			}
		}
	}
}
