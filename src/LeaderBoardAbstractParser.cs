/*
 * Shared setup for the leaderboard downloaders: Configure points the download at the leaderboards
 * domain in the server download mode, and a download error ends the wait, reports a leaderboard
 * error and closes open menus.
 */
using UnityEngine;

public abstract class LeaderBoardAbstractParser : BundledXML
{	
	protected LeaderBoardAbstractParser ()
	{
	}

	public override void OnDownloadError (string error)
	{
		// Marks the description as finished even though the download failed.
		_descriptionDownloadedAndParsed = true;
		GameGlobals.Notifier.Notify(GameError.Code.SERVICE_LEADERBOARDS_DOWNLOAD);
		if(GameFlow.HUDWindow != null)
		{
			GameFlow.HUDWindow.CloseAllMenus();
		}
	}

	public override string GetJbossDownloadPath (string name)
	{
		return Configuration.LeaderBoardsDomain + name;
	}
		
	protected void Configure(string url, bool downloadAtStartup)
	{
		DownloadingMode = DownloadMode.JBOSSSERVER;
		_rootXmlName = url;
		_hasLocalizationDict = false;
		// With downloadAtStartup false, the description is flagged as already parsed from the
		// start.
		_descriptionDownloadedAndParsed = !downloadAtStartup;
	}
}
