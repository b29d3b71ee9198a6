using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	public class SystemMail
	{
	}
}
