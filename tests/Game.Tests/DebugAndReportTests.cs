using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using A2m.Server;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    // The options' AFK timer and bug report and the admin's debug tools, as far as they run without the host.
    [Collection("Engine")]
    public class DebugAndReportTests
    {
        // GameFlowManager's AFK timer (/afkwarning, /afk) notifies USER_AFK_WARN, then USER_AFK_KICK: with the
        // shipped error table the warning is a message that leaves the player in the game, the kick a
        // disconnection that logs out.
        [Fact]
        public void AfkWarningKeepsThePlayerInAndTheKickLogsOut()
        {
            ErrorMessagesXML previous = GameFlow.ErrorMessages;
            var table = new UnityEngine.GameObject("ErrorMessages").AddComponent<ErrorMessagesXML>();   // the notifier's table from now on
            try
            {
                string xml = Path.Combine(AppContext.BaseDirectory, "run", "Resources", "XML");
                table.ReadLocalizationXml(File.ReadAllText(Path.Combine(xml, "ErrorMessageDict_en-US.xml")));
                table.ReadDescriptionXml(File.ReadAllText(Path.Combine(xml, "ErrorMessage.xml")));
                GameError.ErrorData warning = GameGlobals.Notifier.GetErrorFromCode(GameError.Code.USER_AFK_WARN);
                GameError.ErrorData kick = GameGlobals.Notifier.GetErrorFromCode(GameError.Code.USER_AFK_KICK);
                Assert.Equal(GameError.ErrorData.WindowType.GeneralMessage, warning.WindowSkin);
                Assert.False(warning.Reset);
                Assert.Equal(GameError.ErrorData.WindowType.Disconnection, kick.WindowSkin);
                Assert.True(kick.Reset);
                Assert.NotEqual(warning.Text, kick.Text);
            }
            finally
            {
                GameFlow.ErrorMessages = previous;
                UnityEngine.Object.DestroyImmediate(table.gameObject);
            }
        }

        // A lost connection (ServerManager.OnDisconnect notifies Error.Code.DATA_BAD, as ConnectionManager does for a failed
        // room join) shows the warning popup as a disconnection whose OK logs out, as the other connection errors do.
        [Fact]
        public void ALostConnectionShowsTheDisconnectionPopup()
        {
            ErrorMessagesXML previousTable = GameFlow.ErrorMessages;
            UIWarningMsg previousPopup = GameFlow.WarningMsg;
            DebugToolsManager previousTools = GameFlow.DebugToolsManager;
            var table = new UnityEngine.GameObject("ErrorMessages").AddComponent<ErrorMessagesXML>();   // the notifier's table from now on
            var root = new UnityEngine.GameObject("WarningMsg");
            root.SetActive(false);   // its Awake hangs it under the permanent UI
            root.AddComponent<UIContainer>();
            foreach (string part in new[] { "Title", "YellowBG", "OrangeBG", "Quit" })
            {
                var child = new UnityEngine.GameObject(part);
                child.transform.parent = root.transform;
                UIBaseComponent ui = part == "Quit" ? (UIBaseComponent)child.AddComponent<UIButton>() : child.AddComponent<UILabel>();
                ui.RenderWindow = new UIBase.UIWindow();   // serialized fields, as the prefab holds them
                if (ui is UILabel) ((UILabel)ui).Content = new UnityEngine.GUIContent();
            }
            UIWarningMsg popup = root.AddComponent<UIWarningMsg>();
            popup.OrangeButtonTexture.AddRange(new UnityEngine.Texture2D[2]);
            GameFlow.WarningMsg = popup;
            GameGlobals.ConnectionManager.Logout();   // creates the client and its handlers (the notifier asks the ping handler)
            var tools = new UnityEngine.GameObject("DebugTools");
            GameFlow.DebugToolsManager = tools.AddComponent<DebugToolsManager>();   // the error report sends its logs through it
            try
            {
                GameGlobals.Notifier.Notify(new Error(Error.Severity.FATAL, Error.Code.DATA_BAD, "Unexpected disconnection"));
                Assert.True(popup.IsWarningMsgOnScreen());
                Assert.True(popup.IsShuttingDown);   // its OK logs out and quits
            }
            finally
            {
                GameFlow.ErrorMessages = previousTable;
                GameFlow.WarningMsg = previousPopup;
                GameFlow.DebugToolsManager = previousTools;
                UnityEngine.Object.DestroyImmediate(tools);
                UnityEngine.Object.DestroyImmediate(table.gameObject);
                UnityEngine.Object.DestroyImmediate(root);
            }
        }

        // UIBugReport sends its attachments through ReportMessageHandler.ReportBug; the stand-in keeps the
        // report with the player's text and answers with a ticket (a ticket of 0 would keep the window open).
        [Fact]
        public void BugReportIsKeptWithItsTextAndTicketed()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                server.LoginAndChoose("Zanana");
                int ticket = 0;
                var answered = new ManualResetEventSlim();
                ReportMessageHandler.OnReportBugDelegate onReport = t => { ticket = t; answered.Set(); };
                GameGlobals.ReportMessageHandler.OnReportBug += onReport;
                try
                {
                    GameGlobals.ReportMessageHandler.ReportBug(new[]
                    {
                        new ReportDataAttachment("detail", Encoding.UTF8.GetBytes("The hamster walks through the wall")),
                        new ReportDataAttachment("summary", Encoding.UTF8.GetBytes("In-Game Bug Report")),
                    });
                    Assert.True(answered.Wait(ServerFixture.Wait));
                    Assert.NotEqual(0, ticket);
                    JsonObject kept = server.World.Data["reports"].AsArray().Last().AsObject();
                    Assert.Equal(ticket, (int)kept["ticket"]);
                    Assert.Equal("Zanana", (string)kept["from"]);
                    Assert.Equal("The hamster walks through the wall", (string)kept["detail"]);
                }
                finally
                {
                    GameGlobals.ReportMessageHandler.OnReportBug -= onReport;
                }
            }
        }

        // ProfilerManager lists the levels through ExtLevelEditor.GameListLevels and enters each with the admin
        // console's /ChangeLevel: the stand-in lists its levels and starts the one named.
        [Fact]
        public void ProfilerListsTheServersLevelsAndChangesToOne()
        {
            using (var server = new ServerFixture("admin", "admin1"))
            {
                server.LoginAndChoose("Mobo");
                string[] levels = null;
                string started = null;
                var listed = new ManualResetEventSlim();
                var start = new ManualResetEventSlim();
                ExtLevelEditor.OnListLevelsDelegate onList = (error, names) => { levels = names; listed.Set(); };
                ExtLevelEditor.OnStartLevelDelegate onStart = (error, name, around) => { started = name; start.Set(); };
                GameGlobals.ExtLevelEditor.OnListLevels += onList;
                try
                {
                    GameGlobals.ExtLevelEditor.GameListLevels();
                    Assert.True(listed.Wait(ServerFixture.Wait));
                    Assert.Equal(server.World.Data["levels"].AsArray().Select(l => (string)l["name"]), levels);
                    GameGlobals.ExtLevelEditor.OnStartLevel += onStart;   // after the character's own level start
                    GameGlobals.CommandHandler.SlashCommand("/ChangeLevel " + levels[1]);
                    Assert.True(start.Wait(ServerFixture.Wait));
                    Assert.Equal(levels[1], started);
                }
                finally
                {
                    GameGlobals.ExtLevelEditor.OnListLevels -= onList;
                    GameGlobals.ExtLevelEditor.OnStartLevel -= onStart;
                }
            }
        }

        // The HUD's masters, drawn as GameFlowManager draws them: the screen's click layer (the full screen, under the rest) first.
        public class Masters : UnityEngine.MonoBehaviour
        {
            public UIContainer[] Drawn;
            private void OnGUI() { foreach (UIContainer m in Drawn) m.DrawContainer(); }
        }

        private static T Widget<T>(UnityEngine.GameObject go, float x, float y, float w, float h) where T : UIBaseComponent
        {
            T widget = go.AddComponent<T>();
            widget.RenderWindow = new UIBase.UIWindow { WindowOptions = new UIBase.UIWindowOptions(), WindowParams = new UnityEngine.Rect(x, y, w, h) };
            return widget;
        }

        // The bug report's contact e-mail field (a text area, the report's own parts no hover of theirs) takes the focus on a
        // click over the screen's click layer, which claims the hover in each Repaint pass drawn under it.
        [Fact]
        public void ReportTextAreaTakesTheFocusOnAClickOverTheScreensClickLayer()
        {
            Action start = Player.FrameStartHook, end = Player.FrameEndHook;
            Action<Action> gui = Player.GUIHook;
            int width = UnityEngine.Screen.width, height = UnityEngine.Screen.height;
            var layer = new UnityEngine.GameObject("0_ScreenInteraction");
            var report = new UnityEngine.GameObject("BugReport");
            var email = new UnityEngine.GameObject("17_TextArea");
            try
            {
                GUIDriver.Install();
                UnityEngine.Screen.SetResolution(800, 600, false);
                layer.SetActive(false);
                report.SetActive(false);
                email.transform.parent = report.transform;
                Widget<UIContainer>(layer, 0, 0, 800, 600).Depth = 10;
                Widget<UIContainer>(report, 200, 20, 400, 470).TriggerTooltip = false;
                Widget<UITextArea>(email, 20, 360, 360, 30).Content = new UnityEngine.GUIContent("");
                layer.AddComponent<Masters>().Drawn = new[] { layer.GetComponent<UIContainer>(), report.GetComponent<UIContainer>() };
                layer.SetActive(true);
                report.SetActive(true);
                GUIDriver.QueueClick(400, 395);
                while (GUIDriver.Pending > 0) Player.Step();
                Assert.Same(email, GameGlobals.FocusTextField);
            }
            finally
            {
                GameGlobals.FocusTextField = null;
                foreach (var go in new[] { layer, report }) { GameFlow.RemoveUIWindow(go.GetComponent<UIContainer>()); UnityEngine.Object.DestroyImmediate(go); }
                Player.FrameStartHook = start; Player.FrameEndHook = end; Player.GUIHook = gui;
                UnityEngine.Screen.SetResolution(width, height, false);
            }
        }

        // F9/F12 (DebugToolsManager) ask for the opposite subscription with /SetEwSubscribed: membership is
        // billing's, so the stand-in refuses and the account stays unpaid.
        [Fact]
        public void SubscriptionKeyOfTheDebugToolsLeavesMembershipUnpaid()
        {
            using (var server = new ServerFixture("admin", "admin1"))
            {
                server.LoginAndChoose("Mobo");
                bool? subscribed = null;
                string result = null;
                var status = new ManualResetEventSlim();
                var answered = new ManualResetEventSlim();
                CharacterInfoHandler.OnEwSubscriptionStatusChangeDelegate onStatus = s => { subscribed = s; status.Set(); };
                GameCommandHandler.OnSlashCommandResultDelegate onResult = r => { result = r; answered.Set(); };
                GameGlobals.CharacterHandler.OnEwSubscriptionStatusChange += onStatus;
                GameGlobals.CommandHandler.OnSlashCommandResult += onResult;
                try
                {
                    GameGlobals.CommandHandler.SlashCommand(" /SetEwSubscribed 1");
                    Assert.True(status.Wait(ServerFixture.Wait));
                    Assert.True(answered.Wait(ServerFixture.Wait));
                    Assert.False(subscribed);
                    Assert.Contains("billing", result);
                }
                finally
                {
                    GameGlobals.CharacterHandler.OnEwSubscriptionStatusChange -= onStatus;
                    GameGlobals.CommandHandler.OnSlashCommandResult -= onResult;
                }
            }
        }
    }
}
