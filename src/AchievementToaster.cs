/*
 * Turns a server achievement-progress message into UI feedback: it parses the message fields,
 * merges the achievement's static data with the local character's data, and overrides the total
 * progress with the value from the message. A completed achievement queues the
 * achievement-complete menu. Any other status queues a small toaster pointing at the achievement
 * icon. The complete path relies on HUDWindow.MenuInstantiateDone: once the menu finishes
 * instantiating, OnAchievementCompleteNoticationMenuOpen hands the value object to the menu's
 * component. After either path, a stats event is logged.
 */
using System;
using A2m.Server;
using Achievement.StaticData;

/// <summary>
/// Shows Acchievement complete toaster notification
/// or queue achievement into achievement complete notiication window
/// </summary>
public class AchievementToaster 
{
	public void OnAchievementProgressUpdate(string[] args)
	{
		if(GameFlow.AchievementStaticJson.IsDownloadedAndParsed() && args.Length > 0)
		{
			// Fields 3 to 6 hold the id, percent, completion flag and total progress; int.Parse
			// and float.Parse throw on non-numeric text, so a malformed message stops here before
			// any window is queued.
			int achievementId = int.Parse(args[3]);
			float percentProgress = float.Parse(args[4]);
			int isComplete = int.Parse(args[5]);
			int totalProgress = int.Parse(args[6]);

			AchievementStaticData staticAchievementData = GameFlow.AchievementStaticJson.GetStaticDataOfAchievementId(achievementId);
			
			// get latest char achievement progress from static and merge with local player char achievement actual data
			AchievementValueObject achievementVo = GameFlow.AchievementProxy.MergeStaticDataWithCharacterData(staticAchievementData);
			// The count from this message replaces the merged value, so the toaster built later
			// shows the server's latest total.
			achievementVo.TotalProgress = totalProgress;
			
			// show achivement complete toaster notification
			OpenAchievementNotificationWindow(achievementVo);

			// A flag of 0 sends the completion stat and the analytics event; any other value logs
			// the plain progress stat with the flag attached.
			if(isComplete == 0)
			{
				Omniture.LogOmniture("MQStats.trackAchievementComplete", achievementId);
				Analytics.Achievments.OnAchievementComplete(staticAchievementData);
			}
			else
			{
				Omniture.LogOmniture("MQStats.trackAchievement", achievementId, isComplete);
			}
		}
	}

	private void OpenAchievementNotificationWindow(AchievementValueObject valueObject)
	{
		// open achievement complete notifcation window
		if(valueObject.GetStatus() == AchievementValueObject.AchievementCompletionStatus.COMPLETED)
		{
			// Removing before adding keeps a single subscription, because the handler is never
			// unsubscribed after it runs.
			GameFlow.HUDWindow.MenuInstantiateDone -= this.OnAchievementCompleteNoticationMenuOpen;
			GameFlow.HUDWindow.MenuInstantiateDone += this.OnAchievementCompleteNoticationMenuOpen;
			GameFlow.HUDWindow.QueueMenuToOpen(GameFlow.HUDWindow.AchievementCompleteNotification, valueObject);
		}
		// show achievement toaster
		else
		{
			ToasterValueObject vo = this.MakeToasterValueObject(valueObject);
			vo.ToasterPosition = ToasterValueObject.ToasterPositionTypes.ACHIEVEMENT_ICON;
			GameFlow.HUDWindow.ToasterEventsProxy.QueueToasterNotificationMenu(vo);
		}
	}
	
	private void OnAchievementCompleteNoticationMenuOpen(String menuName, System.Object data)
	{
		// MenuInstantiateDone fires for every menu, so only the achievement-complete menu is
		// handled here.
		if(menuName == GameFlow.HUDWindow.AchievementCompleteNotification.MenuName)
		{
			// update how many local player completed achievement in the page
			GameFlow.AchievementProxy.DeltaOfLocalPlayerCompletedAchs++;
			
			UIAchievementCompleteNotification componenet = GameFlow.HUDWindow.AchievementCompleteNotification.Menu.GetComponent<UIAchievementCompleteNotification>();

			// The counter above is already incremented even when the component is missing or data
			// is null; the cast below expects an AchievementValueObject.
			if (componenet != null && data != null)
			{
				componenet.QueueAchievementCompleteNotification((AchievementValueObject)data);
			}
		}
	}

	private ToasterValueObject MakeToasterValueObject(AchievementValueObject achievementValueObject)
	{
		// The icon name wraps the achievement's icon, so icon "Star" gives "ACH_Star_On"; a
		// non-empty IconName makes HasIcon true.
		return new ToasterValueObject()
		{
			Title = achievementValueObject.Title,
			IconName = "ACH_" + achievementValueObject.Icon + "_On",
			TotalProgress = achievementValueObject.TotalProgress,
			TotalForCompletion = achievementValueObject.TotalForCompletion,
		};
	}
}
