/*
 * Sends bug and abuse reports with their attachments, and raises an event with the ticket id from
 * each answer, passing -1 as the fallback when the answer carries none. Both kinds of report share
 * one attachment encoding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// Bug and abuse reports; the server answers with the ticket it opened.
	public class ReportMessageHandler : Handler
	{
		public delegate void OnReportBugDelegate(int ticketId);
		public delegate void OnReportAbuseDelegate(int ticketId);

		public event OnReportBugDelegate OnReportBug;
		public event OnReportAbuseDelegate OnReportAbuse;

		public ReportMessageHandler(GameClient client) : base(client)
		{
			On(Commands.ReportBug, data => { if (OnReportBug != null) OnReportBug(Fields.Int(data, "ticket", -1)); });
			On(Commands.ReportAbuse, data => { if (OnReportAbuse != null) OnReportAbuse(Fields.Int(data, "ticket", -1)); });
		}

		public void ReportBug(ReportDataAttachment[] attachments)
		{
			Send(Commands.ReportBug, "attachments", Attachments(attachments));
		}

		public void ReportAbuse(ReportDataAttachment[] attachments)
		{
			Send(Commands.ReportAbuse, "attachments", Attachments(attachments));
		}

		/// <summary>
		/// Turns the attachments into the wire list of {name, data} tables, with the bytes as
		/// Base64 text. A null array gives an empty list, so a report can go out with no
		/// attachments.
		/// </summary>
		private static ArrayList Attachments(ReportDataAttachment[] attachments)
		{
			ArrayList list = new ArrayList();
			foreach (ReportDataAttachment a in attachments ?? new ReportDataAttachment[0])
			{
				Hashtable h = new Hashtable();
				h["name"] = a.Name;
				h["data"] = Convert.ToBase64String(a.Data);
				list.Add(h);
			}
			return list;
		}
	}
}
