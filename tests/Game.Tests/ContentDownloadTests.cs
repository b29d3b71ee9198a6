using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    // Content download: the XML assets that the publish configurations and the asset dictionary name, and the
    // texts that their readers make of them (the client's Resources hold the files that the bundles name).
    [Collection("Engine")]
    public class ContentDownloadTests
    {
        static string Shipped(string name) { return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "run", "Resources", "XML", name + ".xml")); }

        // The downloader asks the whole prefab library as bundles (DownloaderMain.OnSceneDataReady): each XML asset,
        // those of both publish configurations' XML lists too, arrives with its text.
        [Fact]
        public void EveryXmlAssetArrivesAsABundleHoldingItsText()
        {
            Player.RunFolder = Path.Combine(AppContext.BaseDirectory, "run");
            var managers = new List<GameObject>();
            using (var server = new ServerFixture("tester", "tester1"))
            try
            {
                Configuration.UpdateProperties(false, new SortedDictionary<string, string> { { "asset.bundle", new Uri(Path.Combine(AppContext.BaseDirectory, "www", "Bundles")).AbsoluteUri } });
                SceneData scene = LevelEditorTests.AddSceneData(managers);
                Player.Step();
                server.LoginAsTheGameDoes(true);
                UILoading loading = new GameObject("LoadingScreen").AddComponent<UILoading>();   // each download counts on it
                managers.Add(loading.gameObject);
                loading.enabled = false;
                loading.InitSequenceDone = true;
                LevelEditorTests.StepUntil(() => scene.SceneDataReady);
                List<string> xml = scene.LevelData.PrefabLibs.AssetObjects.Values.Where(a => a.AssetType == AssetInfo.TypeAsset.XML).Select(a => a.Name).ToList();
                Assert.Contains("UIText", xml);          // a bundle of the asset dictionary
                Assert.Contains("PetBattlePets", xml);   // the game's publish configuration
                Assert.Contains("ItemCatalog", xml);     // the virtual goods' one

                var arrived = new List<string>();
                scene.BackgroundAssetBundleDownloadManager.StartDownloadOfTheseBundles((name, data) => arrived.Add(name), null, xml, false);
                LevelEditorTests.StepUntil(() => arrived.Count == xml.Count);

                Assert.All(xml, name => Assert.IsType<TextAsset>(scene.BackgroundAssetBundleDownloadManager.GetMainAsset(name)));
                Assert.Contains("<petBattlePet ", ((TextAsset)scene.BackgroundAssetBundleDownloadManager.GetMainAsset("PetBattlePets")).text);
            }
            finally
            {
                managers.ForEach(UnityEngine.Object.DestroyImmediate);
            }
        }

        // The downloader's flow holds its one scene, whose next is itself (the flow's last scene has no other), not a level
        // outside the flow that LoadNextLevel cannot find.
        [Fact]
        public void TheDownloadersOnlySceneIsItsOwnNext()
        {
            var before = GameFlow.GameFlowScenes.ToList();
            try
            {
                GameFlow.SetGameFlow(GameFlow.GameFlowType.Downloader);
                Assert.Equal(GameFlow.LevelType.Init, GameFlow.GetNextLevel(GameFlow.LevelType.Init));
            }
            finally
            {
                GameFlow.GameFlowScenes.Clear();
                foreach (var scene in before) GameFlow.GameFlowScenes.Add(scene.Key, scene.Value);
            }
        }

        // A loading hint's title and text are ids of its dictionary: read before it, the hints stay empty.
        [Fact]
        public void LoadingHintsAreReadOnlyAfterTheirDictionary()
        {
            var hints = new GameObject("LoadingHints").AddComponent<LoadingHintsXML>();

            hints.ReadDescriptionXml(Shipped("LoadingScreenHint"));
            Assert.Empty(hints.GetHintsMessages());

            hints.ReadLocalizationXml(Shipped("LoadingScreenHintDict_en-US"));
            hints.ReadDescriptionXml(Shipped("LoadingScreenHint"));
            Assert.Equal("Stomp: Land on an enemy to stomp it.", hints.GetHintsMessages().Select(h => h.Title + ": " + h.Text).Last());
            UnityEngine.Object.DestroyImmediate(hints.gameObject);
        }

        // The badge titles are kept by tribe; a badge that the file does not list has none.
        [Fact]
        public void BadgeTitlesAreKeptByTribe()
        {
            var badges = new GameObject("BadgeRewards").AddComponent<BadgeRewardsXML>();
            badges.ReadLocalizationXml(Shipped("BadgeRewardsDict_en-US"));

            badges.ReadDescriptionXml(Shipped("BadgeRewards"));

            Assert.Equal("Bone Veteran", badges.GetBadgeRewardInfo(A2m.Server.TribeType.Bone, 2).TitleName);
            Assert.Null(badges.GetBadgeRewardInfo(A2m.Server.TribeType.Bone, 3));
            UnityEngine.Object.DestroyImmediate(badges.gameObject);
        }

        // A tribe that the file lists no badge for has no badge title either (the power jewel menu asks for its tribe's).
        [Fact]
        public void TribeWithoutBadgesHasNoBadgeTitle()
        {
            var badges = new GameObject("BadgeRewards").AddComponent<BadgeRewardsXML>();
            badges.ReadLocalizationXml(Shipped("BadgeRewardsDict_en-US"));

            badges.ReadDescriptionXml(Shipped("BadgeRewards"));

            Assert.Null(badges.GetBadgeRewardInfo(A2m.Server.TribeType.Brightvale, 1));
            UnityEngine.Object.DestroyImmediate(badges.gameObject);
        }

        // A comment between a conversation's lines is no line: the dialogs are read as without it.
        [Fact]
        public void CommentInAConversationIsNoLine()
        {
            DialogXML previous = GameFlow.DialogXML;
            var dialogs = new GameObject("Dialogs").AddComponent<DialogXML>();
            try
            {
                dialogs.ReadLocalizationXml(Shipped("DialogDict_en-US"));

                dialogs.ReadDescriptionXml(Shipped("Dialog").Replace("<line textid=\"2\"", "<!-- the warning --><line textid=\"2\""));

                Assert.Equal(new[] { "Welcome to the town square!", "Watch out for the hamster." }, dialogs.GetDialog(1, 1).Select(l => l.Text));
                Assert.Equal("Come back soon!", dialogs.GetDialog(181, 2).Single().Text);
            }
            finally
            {
                GameFlow.DialogXML = previous;
                UnityEngine.Object.DestroyImmediate(dialogs.gameObject);
            }
        }
    }
}
