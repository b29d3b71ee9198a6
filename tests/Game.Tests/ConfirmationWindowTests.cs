using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    // The yes/no window (HUDWindow's ConfirmationMsg) that ConfirmationManager opens for one request at a time:
    // the HUD has the manager fill the window as it opens, and frees the manager whichever way the window closes; and a popup
    // over the hidden HUD, whose button presses reach the game's click dispatch.
    [Collection("Engine")]
    public class ConfirmationWindowTests
    {
        // The window's answers, as the windows that ask (UISocialNoteBook, DelayedLevelChangeManager...) receive them.
        public class Asker : MonoBehaviour
        {
            public readonly List<ConfirmationDefines.ConfirmationAnswer> Answers = new List<ConfirmationDefines.ConfirmationAnswer>();
            private void OnConfirmation(ConfirmationDefines.ConfirmationAnswer answer) { Answers.Add(answer); }
        }

        // A widget as a scene holds it: the engine fills its window and content.
        internal static T Widget<T>(GameObject go) where T : UIBaseComponent
        {
            T widget = go.AddComponent<T>();
            widget.RenderWindow = new UIBase.UIWindow { WindowOptions = new UIBase.UIWindowOptions() };
            UILabel label = widget as UILabel;
            if (label != null && label.Content == null) label.Content = new GUIContent();
            return widget;
        }

        // The HUD's toaster proxy subscribes to the shared handlers for their lifetime, as the game's one HUD does: this
        // test's HUD ends with the test, and so do its subscriptions (a later test's server push would reach its toasters).
        internal static void Unsubscribe(object proxy)
        {
            foreach (object handler in new object[] { GameGlobals.AchievementsHandler, GameGlobals.FriendsHandler, GameGlobals.PetBattleHandler, GameGlobals.TradeHandler, GameGlobals.GroupHandler, GameGlobals.MinigameHandler })
                foreach (EventInfo e in handler.GetType().GetEvents())
                {
                    var subscribers = e.DeclaringType.GetField(e.Name, BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(handler) as Delegate;
                    foreach (Delegate d in subscribers?.GetInvocationList() ?? new Delegate[0])
                        if (d.Target == proxy) e.RemoveEventHandler(handler, d);
                }
        }

        // The game flow's click dispatch (GameFlowManager): it reads the mouse presses in its OnGUI, at its last master's depth.
        public class Dispatch : MonoBehaviour
        {
            public int Presses;
            private void OnGUI() { if (Event.current.type == EventType.MouseDown) Presses++; GUI.depth = 1; }
        }

        // A popup (drawn on top: depth -1) open over the hidden HUD (a minigame's, whose HUD draws its open windows itself) leaves
        // the press on its button to the game flow's dispatch, which the button's own GUI.Button would otherwise use up first.
        [Fact]
        public void APopupOverTheHiddenHudLeavesThePressToTheClickDispatch()
        {
            GameGlobals.ConnectionManager.Logout();
            var hud = new GameObject("HUD");
            HUDWindow window = null;
            Dispatch dispatch = null;
            GUIDriver.Install();
            try
            {
                hud.SetActive(false);
                Widget<UIContainer>(hud).Depth = 2;
                window = hud.AddComponent<HUDWindow>();
                var menu = new GameObject("ContextualPopupMenu");
                menu.SetActive(false);
                menu.transform.parent = hud.transform;
                Widget<UIContainer>(menu).Depth = -1;
                menu.GetComponent<UIContainer>().RenderWindow.WindowParams = new Rect(200, 200, 400, 200);
                var yes = new GameObject("Yes");
                yes.transform.parent = menu.transform;
                Widget<UIButton>(yes).RenderWindow.WindowParams = new Rect(20, 150, 100, 30);
                hud.SetActive(true);
                dispatch = new GameObject("GameFlowManager").AddComponent<Dispatch>();
                window.ShowHUD(false);
                Assert.True(window.OpenMenu(window.ContextualPopupMenu));
                for (int frame = 0; frame < 3; frame++) Player.Step();
                GUIDriver.QueueClick(270f * Screen.width / 800, 365f * Screen.height / 600);   // on Yes, in the 800 by 600 screen the HUD draws in
                for (int frame = 0; frame < 4; frame++) Player.Step();
                Assert.Equal(1, dispatch.Presses);
            }
            finally
            {
                if (dispatch != null) UnityEngine.Object.DestroyImmediate(dispatch.gameObject);
                Player.FrameStartHook = Player.FrameEndHook = null;
                Player.GUIHook = null;
                if (window != null) Unsubscribe(window.ToasterEventsProxy);
                UnityEngine.Object.DestroyImmediate(hud);
                Player.Step();
            }
        }

        [Fact]
        public void OpenedWindowShowsTheRequestAndAWindowClosedOtherwiseTakesTheNext()
        {
            GameGlobals.ConnectionManager.Logout();   // the client's handlers, which the HUD's toasters subscribe to
            var hud = new GameObject("HUD");
            HUDWindow window = null;
            try
            {
                hud.SetActive(false);
                Widget<UIContainer>(hud);
                window = hud.AddComponent<HUDWindow>();
                window.ConfirmationManager = hud.AddComponent<ConfirmationManager>();
                var menu = new GameObject("ConfirmationMsg");
                menu.SetActive(false);
                menu.transform.parent = hud.transform;
                Widget<UIContainer>(menu);
                menu.AddComponent<UIConfirmation>().Backgrounds = new[] { new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1) };
                foreach (string part in new[] { "Background", "Title", "Yes", "No" })
                {
                    var child = new GameObject(part);
                    child.transform.parent = menu.transform;
                    if (part == "Title") Widget<UIText>(child); else if (part == "Background") Widget<UILabel>(child); else Widget<UIButton>(child);
                }
                hud.SetActive(true);
                Asker asker = new GameObject("Asker").AddComponent<Asker>();

                window.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.AddFriend, asker.gameObject, "Add Kibo?");
                Assert.Equal("Add Kibo?", window.ConfirmationMsg.Menu.transform.FindChild("Title").GetComponent<UIText>().GetText());
                window.ConfirmationMsg.Menu.GetComponent<UIConfirmation>().Confirmation("true");
                Assert.True(asker.Answers[0].IsAccepted);

                // closed without the asker closing it (a level change closes every window): the next request opens
                window.CloseAllMenus();
                window.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.Block, asker.gameObject, "Block Kibo?");
                Assert.Single(asker.Answers);
                Assert.Equal("Block Kibo?", window.ConfirmationMsg.Menu.transform.FindChild("Title").GetComponent<UIText>().GetText());
                UnityEngine.Object.DestroyImmediate(asker.gameObject);
            }
            finally
            {
                if (window != null) Unsubscribe(window.ToasterEventsProxy);
                UnityEngine.Object.DestroyImmediate(hud);
                Player.Step();
            }
        }
    }
}
