using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    // The yes/no window (HUDWindow's ConfirmationMsg) that ConfirmationManager opens for one request at a time:
    // the HUD has the manager fill the window as it opens, and frees the manager whichever way the window closes.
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
        private static T Widget<T>(GameObject go) where T : UIBaseComponent
        {
            T widget = go.AddComponent<T>();
            widget.RenderWindow = new UIBase.UIWindow { WindowOptions = new UIBase.UIWindowOptions() };
            UILabel label = widget as UILabel;
            if (label != null && label.Content == null) label.Content = new GUIContent();
            return widget;
        }

        // The HUD's toaster proxy subscribes to the shared handlers for their lifetime, as the game's one HUD does: this
        // test's HUD ends with the test, and so do its subscriptions (a later test's server push would reach its toasters).
        private static void Unsubscribe(object proxy)
        {
            foreach (object handler in new object[] { GameGlobals.AchievementsHandler, GameGlobals.FriendsHandler, GameGlobals.PetBattleHandler, GameGlobals.TradeHandler, GameGlobals.GroupHandler, GameGlobals.MinigameHandler })
                foreach (EventInfo e in handler.GetType().GetEvents())
                {
                    var subscribers = e.DeclaringType.GetField(e.Name, BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(handler) as Delegate;
                    foreach (Delegate d in subscribers?.GetInvocationList() ?? new Delegate[0])
                        if (d.Target == proxy) e.RemoveEventHandler(handler, d);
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
