using System;

namespace A2m.Diagnostics
{
	public static class Debug
	{
	}
}
