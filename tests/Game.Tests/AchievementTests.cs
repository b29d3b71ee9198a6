/*
 * Drives achievements through a local server fixture and its web site, then checks two achievement
 * widgets built from bare GameObjects. The first test subscribes to progress pushes, plays and
 * quits a pet battle, and then feeds the static and character data fetched over HTTP into the
 * readers that the achievement proxy merges into the listed achievements. The other tests hold a
 * window or banner inactive while its child widgets are attached, activate it, and step frames
 * before checking the result. Each test undoes in its finally block the subscriptions, objects and
 * GameFlow globals it changed. The Engine collection keeps xUnit from running these tests in
 * parallel with other tests in that collection, which share the same engine state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using A2m.Server;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    // Achievements: the server pushes achievement.progress as the player does what an achievement counts (here a pet
    // battle played, even one given up), and its web side serves the list and the character's progress, which the
    // game's readers merge into what the achievement window lists.
    [Collection("Engine")]
    public class AchievementTests
    {
        internal static int FreePort()
        {
            // Port 0 makes the operating system pick an unused loopback port; the port is read and
            // then released so that the web site can bind it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void PlayedBattleCompletesItsMedalInTheWindowsList()
        {
            int port = FreePort();
            using (var server = new ServerFixture("tester", "tester1"))
            using (var web = new GameServer.WebSite(Path.Combine(AppContext.BaseDirectory, "www"), port, server.World, 0))
            using (var http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + port + "/") })
            using (new PetBattleTests.WithoutArena())
            {
                // Started before any request, because every HTTP call below goes to this site.
                web.Start();
                var progress = new List<string[]>();
                var pushed = new ManualResetEventSlim();
                // Each push is recorded and the event is set, so the test waits for the push
                // instead of polling for it.
                AchievementsHandler.OnAchievementProgressUpdateDelegate onProgress = args => { progress.Add(args); pushed.Set(); };
                // The handler is subscribed before the battle so that the push cannot be missed,
                // and it is removed in the finally block so that later tests on the shared handler
                // don't record into this list.
                GameGlobals.AchievementsHandler.OnAchievementProgressUpdate += onProgress;
                var statics = new GameObject("AchievementStatic").AddComponent<AchievementStaticJson>();
                var character = new GameObject("AchievementCharacter").AddComponent<AchievementCharacterJson>();
                try
                {
                    // The player has to be in the arena before the pets are selected and the
                    // battle is quit.
                    PetBattleTests.EnterArena(server);
                    GameGlobals.PetBattleHandler.SentPetBattleSelectedPets("Zanana", "5001,5101,5002", "5003,5102,5103");
                    GameGlobals.PetBattleHandler.SendPetBattleQuit("Zanana");
                    // Wait returns false, failing the test, if nothing arrives within
                    // ServerFixture.Wait; the Single that follows also requires exactly one push.
                    // Its achievement field "2" is the Id checked in the merged list below.
                    Assert.True(pushed.Wait(ServerFixture.Wait));
                    // the layout the toaster reads: [3] the achievement, [4] percent, [5] steps left, [6] progress
                    Assert.Equal(new[] { "2", "100", "0", "1" }, progress.Single().Skip(3));

                    // The static achievement list comes from the web side, so the categories and
                    // titles below are the server's data.
                    statics.ReadDescriptionXml(http.GetStringAsync("achievements/api/static").Result);
                    var categories = statics.GetAllCategoryTypes();
                    Achievement.Sorter.AchievementSorter.SortCategoryList(ref categories);
                    Assert.Equal("All", categories[0].title);   // the window's first category button asks for every achievement
                    // Adding Time.time as the query makes this request's URL differ from the other
                    // requests' URLs.
                    character.ReadDescriptionXml(http.GetStringAsync("achievements/api/character/1/101?" + Time.time).Result);
                    List<AchievementValueObject> shown = GameFlow.AchievementProxy.BatchGetAllAchievementData(statics.GetAllStaticData().Count, true);
                    // Only Pet Apprentice is complete (1 of 1), which is the battle just played;
                    // the other two achievements are untouched at 0 of 3.
                    Assert.Equal("Hamster Hunter 0/3 NOT_STARTED, Pet Apprentice 1/1 COMPLETED, Pet Master 0/3 NOT_STARTED",
                        string.Join(", ", shown.Select(a => a.Title + " " + a.TotalProgress + "/" + a.TotalForCompletion + " " + a.GetStatus())));
                    Assert.True(shown.Single(a => a.Id == 2).Conditions.Single().IsComplete);
                    Assert.Equal(5, GameFlow.AchievementProxy.GetHeroScore());
                }
                finally
                {
                    GameGlobals.AchievementsHandler.OnAchievementProgressUpdate -= onProgress;
                    // The reader objects are destroyed so that no other test finds them in the
                    // scene.
                    UnityEngine.Object.DestroyImmediate(statics.gameObject);
                    UnityEngine.Object.DestroyImmediate(character.gameObject);
                }
            }
        }

        // A category without achievements sets up an empty list (UIAchievementDescriptionsWindow): no row, and the
        // scrollbar hidden, instead of the setup stopping on a missing first row.
        [Fact]
        public void EmptyCategoryListsNoRows()
        {
            var window = new GameObject("AchievementDescriptionsWindow");
            // The window stays inactive until its children and their window sizes exist, so its
            // components wake with everything in place.
            window.SetActive(false);
            try
            {
                var list = window.AddComponent<UIAchievementDescriptionsWindow>();
                // The test looks up these children by exactly these names.
                foreach (string part in new[] { "ScrollViewList", "VerticalScrollBar", "AchievementDescriptionTemplate" })
                    new GameObject(part).transform.parent = window.transform;
                var view = ConfirmationWindowTests.Widget<UIScrollBarsViewedContainer>(window.transform.FindChild("ScrollViewList").gameObject);
                view.RenderWindow.WindowParams = new Rect(0, 0, 420, 420);
                ConfirmationWindowTests.Widget<UIScrollbar>(window.transform.FindChild("VerticalScrollBar").gameObject);
                window.transform.FindChild("VerticalScrollBar").gameObject.AddComponent<UITransitionHandler>();
                ConfirmationWindowTests.Widget<UIContainer>(window.transform.FindChild("AchievementDescriptionTemplate").gameObject).RenderWindow.WindowParams = new Rect(0, 0, 415, 90);
                window.SetActive(true);
                // Runs one frame so that the activated components start before the list is set up.
                Player.Step();
                list.SetupAndSortAchievementDescriptions(new List<AchievementValueObject>(), Achievement.Sorter.SortTypes.PROGRESS);
                // An empty list leaves the scroll view without any row children, and the scrollbar
                // is not displayed.
                Assert.Equal(0, view.transform.childCount);
                Assert.False(window.transform.FindChild("VerticalScrollBar").GetComponent<UIScrollbar>().GetDisplay());
            }
            finally
            {
                // Destroying the window also removes the child objects made under it.
                UnityEngine.Object.DestroyImmediate(window);
            }
        }

        // A medal completed while another's banner shows (UIAchievementCompleteNotification) gets its own banner once that
        // one's time is up, instead of the first banner shown again.
        [Fact]
        public void MedalCompletedDuringABannerIsShownAfterIt()
        {
            // The globals this test replaces are saved so that the finally block can restore them.
            var level = GameFlow.InfoLevel;
            var icons = GameFlow.IconBankManager;
            GameFlow.InfoLevel = new WorldGraphDefines.LevelInfo();
            var bank = new GameObject("IconBank").AddComponent<IconBankManager>();
            var notice = new GameObject("AchievementCompleteNotification");
            notice.SetActive(false);   // its widgets wake with their windows set, as a scene's do
            try
            {
                var banner = notice.AddComponent<UIAchievementCompleteNotification>();
                banner.ParentContainer = ConfirmationWindowTests.Widget<UIContainer>(notice);
                banner.TransitionHandler = notice.AddComponent<UITransitionHandler>();
                UILabel[] labels = new UILabel[5];
                for (int i = 0; i < labels.Length; i++)
                    labels[i] = ConfirmationWindowTests.Widget<UILabel>(new GameObject("Label" + i) { transform = { parent = notice.transform } });
                banner.TitleLabel = labels[0]; banner.TitleShadowLabel = labels[1]; banner.IconLabel = labels[2];
                banner.AchievementCompletedLabel = labels[3]; banner.BackgroundSparklesLabel = labels[4];
                notice.SetActive(true);
                // The first banner is queued, and one frame starts showing it.
                banner.QueueAchievementCompleteNotification(new AchievementValueObject(new Achievement.StaticData.AchievementStaticData { title = "Apprentice" }, 1, null));
                Player.Step();
                // Queued while the first banner is still on screen.
                banner.QueueAchievementCompleteNotification(new AchievementValueObject(new Achievement.StaticData.AchievementStaticData { title = "Master" }, 1, null));
                // Frames run until 6.5 seconds of game time have passed, which is long enough for
                // the first banner's time to end and for the queued one to show.
                for (float end = Time.time + 6.5f; Time.time < end; ) Player.Step();
                // Trim makes the check ignore whitespace around the title in the label.
                Assert.Equal("Master", banner.TitleLabel.Content.text.Trim());
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(notice);
                UnityEngine.Object.DestroyImmediate(bank.gameObject);
                // Restored after the objects are destroyed, so the next tests see the original
                // level info and icon bank.
                GameFlow.InfoLevel = level;
                GameFlow.IconBankManager = icons;
            }
        }
    }
}
