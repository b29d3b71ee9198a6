using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using A2m.Server;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Tutorials: the town square's companion trigger (level 1, object 30) names a persistent companion event whose
    // tutorial (TutorialsXML) runs in the tutorial bank with its messages; once it is done the event is saved through
    // the client library, and the server hands it back as completed, so the trigger does not start it again.
    [Collection("Engine")]
    public class TutorialTests
    {
        static string Shipped(string name) { return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "run", "Resources", "XML", name + ".xml")); }

        [Fact]
        public void TriggersTutorialIsSavedAsCompletedOnce()
        {
            var events = new GameObject("CompanionEvents").AddComponent<CompanionEventsXML>();
            var tutorials = new GameObject("Tutorials").AddComponent<TutorialsXML>();
            var messages = new GameObject("TutorialMessages").AddComponent<TutorialMessageXML>();
            var trigger = new GameObject("TutorialTriggerController").AddComponent<TutorialTriggerController>();
            var saved = new ManualResetEventSlim();
            CharacterInfoHandler.OnEventCompletedDelegate onSaved = list => { if (list.Contains(1)) saved.Set(); };
            try
            {
                events.ReadLocalizationXml(Shipped("CompanionEventDict_en-US"));
                events.ReadDescriptionXml(Shipped("CompanionEvent"));
                tutorials.ReadDescriptionXml(Shipped("Tutorials"));
                messages.ReadLocalizationXml(Shipped("TutorialMessageDict_en-US"));
                messages.ReadDescriptionXml(Shipped("TutorialMessage"));

                CompanionDefines.CompanionEvent welcome = events.GetCompanionEvent(1);
                var infos = new TutorialDefines.TutorialInfos();
                Assert.True(tutorials.GetTutorialInfos(welcome.TutorialId, ref infos));
                Assert.Equal("TutorialBank Welcome", infos.CategoryName + " " + infos.Name);
                Assert.True(welcome.IsPersistent);
                Assert.StartsWith("Welcome to the town square!", messages.GetTutorialMessageLocalization("Welcome01"));

                using (var server = new ServerFixture("tester", "tester1"))
                {
                    server.LoginAndChoose("Zanana");
                    Assert.False(GameGlobals.CharacterInfos.IsEventCompleted(welcome.EventId));
                    GameGlobals.CharacterHandler.OnEventCompleted += onSaved;
                    trigger.GetTutorialCompletionDelegate(welcome)();   // the tutorial's end
                    Assert.True(GameGlobals.CharacterInfos.IsEventCompleted(welcome.EventId));
                    Assert.True(saved.Wait(ServerFixture.Wait));
                    Assert.Contains(1, server.World.FindCharacter("Zanana", out _)["events"].AsArray().Select(e => (int)e));
                }
            }
            finally
            {
                GameGlobals.CharacterHandler.OnEventCompleted -= onSaved;
                foreach (Component c in new Component[] { events, tutorials, messages, trigger }) UnityEngine.Object.DestroyImmediate(c.gameObject);
            }
        }

        // a new login hands the character's completed events back, so a tutorial seen in an earlier session does not start again
        [Fact]
        public void CompletedEventsComeBackAtTheNextLogin()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                lock (server.World.Lock) server.World.FindCharacter("Zanana", out _)["events"] = new JsonArray(1);
                GameGlobals.CharacterInfos.CompletedEvents = new List<int>();   // the game started again
                server.LoginAndChoose("Zanana");
                Assert.True(GameGlobals.CharacterInfos.IsEventCompleted(1));
            }
        }

        // the companion dialog (UIDialogBox) splits its message into pages with UIText.DispatchTextLineByLine: each page keeps
        // its own tags whole, two tags side by side at the start as well as a tag inside a word of a later page
        [Fact]
        public void DialogPagesKeepTheirTagsWhole()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                server.LoginAndChoose("Zanana");   // a page turns the player's name back into its tag
                var go = new GameObject("DialogText");
                try
                {
                    UIText text = ConfirmationWindowTests.Widget<UIText>(go);
                    text.RenderWindow.WindowParams = new Rect(0, 0, 60, 100);   // one 4-letter word a line (7 pixels a letter)
                    bool endFound = false;
                    List<string> pages = text.DispatchTextLineByLine("<b><i>aaaa bb</i>bb cccc", 1, ref endFound);
                    Assert.Equal(new[] { "<b><i>aaaa", "bb</i>bb", " cccc" }, pages);
                }
                finally { UnityEngine.Object.DestroyImmediate(go); }
            }
        }

        // a second click on an open category (the navigator asks to show it again) closes it: its tutorial list is hidden
        // with the collapsed row, arrow and selection
        [Fact]
        public void ASecondClickOnACategoryHidesItsList()
        {
            var root = new GameObject("TutorialCategory");
            root.SetActive(false);
            try
            {
                ConfirmationWindowTests.Widget<UIContainer>(root);
                GameObject Child(string name, string parent) { var go = new GameObject(name); go.transform.parent = parent == null ? root.transform : root.transform.Find(parent); return go; }
                Child("TutorialCategoryBackground", null);
                ConfirmationWindowTests.Widget<UILabel>(Child("TC_Name", "TutorialCategoryBackground"));
                ConfirmationWindowTests.Widget<UILabel>(Child("TC_Arrow", "TutorialCategoryBackground"));
                UIButton button = ConfirmationWindowTests.Widget<UIButton>(Child("TC_Button", "TutorialCategoryBackground"));
                UIContainer list = ConfirmationWindowTests.Widget<UIContainer>(Child("TutorialList", null));
                GameObject tutorials = Child("Tutorials", "TutorialList");
                ConfirmationWindowTests.Widget<UIScrollViewContainer>(tutorials);
                root.AddComponent<UITutorialCategory>().ElementsScrollView = tutorials;
                root.SetActive(true);   // awake, not started: the rows are not what is looked at

                root.SendMessage("ShowDropDownList", true);
                Assert.True(list.GetDisplay() && button.IsSelected());
                root.SendMessage("ShowDropDownList", true);
                Assert.False(button.IsSelected());
                Assert.False(list.GetDisplay());
            }
            finally { UnityEngine.Object.DestroyImmediate(root); }
        }

        // the Welcome tutorial's validator answers its companion trigger's zone, not the tutorial check that a pet's daily boost makes
        [Fact]
        public void TheWelcomeValidatorAnswersItsZoneOnly()
        {
            var manager = new GameObject("TutorialManager").AddComponent<UITutorialManager>();
            new GameObject("TutorialBank_Welcome").transform.parent = manager.transform;
            try
            {
                Assert.True(manager.Trigger("TutorialBank_Welcome", TutorialTriggerController.TutorialTriggerType.OnTriggerZone, out bool found));
                Assert.False(manager.Trigger("TutorialBank_Welcome", TutorialTriggerController.TutorialTriggerType.OnDailyXPBoost, out found));
            }
            finally { UnityEngine.Object.DestroyImmediate(manager.gameObject); }
        }

        // a container step (TutorialContainerInteraction) whose ChildName names no child of its container keeps the
        // container as its item, as a container without children does
        [Fact]
        public void AContainerStepWithoutItsNamedChildKeepsTheContainer()
        {
            var messages = new GameObject("TutorialMessages").AddComponent<TutorialMessageXML>();
            var container = new GameObject("Container");
            var child = new GameObject("OkButton");
            child.transform.parent = container.transform;
            ConfirmationWindowTests.Widget<UIButton>(child);
            UIContainer ui = ConfirmationWindowTests.Widget<UIContainer>(container);
            ui.UpdateChilds();
            var step = new GameObject("Step").AddComponent<TutorialContainerInteraction>();
            step.UIItem = ui;
            step.ChildName = "CancelButton";
            step.ConditionType = UIBaseTurorialInteraction.UIValidation.Wait;
            step.Description = "Welcome01";
            try
            {
                step.SetFocus();
                Assert.Same(ui, step.UIItem);
            }
            finally
            {
                TutorialData.ResetTutorial();   // the step's focus ends with the test
                foreach (GameObject go in new[] { messages.gameObject, container, step.gameObject }) UnityEngine.Object.DestroyImmediate(go);
            }
        }
    }
}
