using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	// A gift mail from the studio: its texts and the items it gives, by item id.
	public class SystemMail
	{
		public int MailId;
		public string SubjectText;
		public string BodyText;
		public Dictionary<int, ItemDescription> Items = new Dictionary<int, ItemDescription>();

		internal SystemMail(IDictionary d, ItemHandler items)
		{
			MailId = Fields.Int(d, "id");
			SubjectText = Fields.Str(d, "subject");
			BodyText = Fields.Str(d, "body");
			foreach (int itemId in Fields.Ints(d, "items"))
			{
				ItemDescription item = items != null ? items.GetItemFromId(itemId) : null;
				if (item != null) Items[itemId] = item;
			}
		}
	}
}
