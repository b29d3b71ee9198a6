using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    // The level editor's job, through the parts its map screen (DraraRexMapGUI) joins: SceneData loads the
    // prefab library after login, the spawn point's bundle is downloaded, a spawn point is placed with
    // CommandAddObject, undone and done again, and the level is saved (LEData.SaveXml) and loaded back.
    [Collection("Engine")]
    public class LevelEditorTests
    {
        [Fact]
        public void PlacedSpawnPointIsUndoneRedoneSavedAndLoadedBack()
        {
            // the placeholder bundle "Spawn point.1.unity3d" names this resource
            Player.AddResource("LevelEditor/Spawn point", Player.CreatePrefab("Spawn point", go =>
            {
                go.AddComponent<SpawnPoint>();
                go.AddComponent<PrefabLevelEditorInfo>().Name = "Spawn point";
            }));
            string file = Path.Combine(Path.GetTempPath(), "LevelEditorTests-" + Guid.NewGuid().ToString("N") + ".xml");
            var managers = new List<GameObject>();
            using (var server = new ServerFixture("tester", "tester1"))
            try
            {
                Configuration.UpdateProperties(false, new SortedDictionary<string, string> { { "asset.bundle", new Uri(Path.Combine(AppContext.BaseDirectory, "www", "Bundles")).AbsoluteUri } });
                SceneData scene = AddSceneData(managers);
                Player.Step();                       // Start: SceneData waits for the login
                server.LoginAsTheGameDoes(true);     // OnLogin: the prefab library, LEData and the undo history
                // the map screen's downloads count on the loading screen, whose start-up count is over by then (CustomizationGUI)
                UILoading loading = new GameObject("LoadingScreen").AddComponent<UILoading>();
                managers.Add(loading.gameObject);
                loading.enabled = false;
                loading.InitSequenceDone = true;
                StepUntil(() => scene.SceneDataReady);
                var loaded = false;
                scene.AssetBundleDownloadManager.StartDownloadOfThisBundle((name, data) => loaded = true, null, "Spawn point");
                StepUntil(() => loaded);

                // the brush's object on tile (2,1), as DraraRexMapGUI.NewObject makes it
                LEData level = scene.LevelData;
                PrefabInfo prefab = level.PrefabLibs.GetPrefabByName("Spawn point");
                var placed = new ObjectInfo(prefab);
                placed.SetAttributesFromObject(scene.AssetBundleDownloadManager.GetMainAssetGO("Spawn point"));
                placed = (ObjectInfo)placed.Clone();
                placed.PositionInGrid = new ScenePosition(2, 1);
                var tile = new Vector3(2, 1, 0);
                Assert.False(scene.ExecuteCommand(new CommandAddObject(level, prefab, new List<ScenePosition>(), new List<ScenePosition>(), LEData.Plane0Id, placed, DraraRexMapGUI.ObjectLayer.SolidAndTransparent)));
                Assert.Single(level.GetLEObjectsContainingThisTile(tile, LEData.Plane0Id));
                scene.UnDo();
                Assert.Empty(level.GetLEObjectsContainingThisTile(tile, LEData.Plane0Id));
                Assert.NotEqual(string.Empty, level.SaveXml(file));   // a level needs a spawn point
                scene.ReDo();
                Assert.Equal(string.Empty, level.SaveXml(file));

                var back = new LEData(level.PrefabLibs);
                back.Load(file);
                List<SelectedObject> objects = back.GetLEObjectsContainingThisTile(tile, LEData.Plane0Id);
                Assert.Single(objects);
                Assert.Equal("Spawn point", objects[0].Name);
                Assert.Equal(placed.ObjectId, objects[0].Obj.ObjectId);
            }
            finally
            {
                File.Delete(file);
                managers.ForEach(UnityEngine.Object.DestroyImmediate);
            }
        }

        // a level saved with blocks left of x 0 keeps its negative origin (minx); the editor's Delete takes a selected object
        // out of the load unit that Add filed it in
        [Fact]
        public void DeleteTakesTheSelectedObjectOutOfALevelWithANegativeOrigin()
        {
            var level = new LEData();
            level.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><tilemap version=\"1.02\"><item name=\"Map Num Screens\" x=\"3\" y=\"1\" minx=\"-10\" miny=\"0\" /></tilemap>");
            Assert.Equal(-10f, level.MinX);
            var placed = new ObjectInfo(new PrefabInfo("Spawn point")) { Position = new Vector3(15f, 1f, 0f), Selected = true };
            level.Add(new SelectedObject(placed, "Spawn point", LEData.Plane0Id));
            Assert.Single(level.GetAllObjectsOfPrefabNameInAllPlanes("Spawn point"));
            level.DeleteSelected();
            Assert.Empty(level.GetAllObjectsOfPrefabNameInAllPlanes("Spawn point"));
        }

        // An enemy's projectile and shooting settings, saved as text by the editor on a machine whose decimal
        // separator is a comma, are read back with the same values.
        [Fact]
        public void EnemyShotSettingsAreReadBackOnACommaDecimalMachine()
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
            try
            {
                var projectile = new ProjectileProperties(new ProjectileProperties("Bullet", 1.5f, 30.25f, 3, 0.2f, 2.5f, 9.8f, true).ToString());
                Assert.Equal(1.5f, projectile.projectileSpeed);
                Assert.Equal(9.8f, projectile.gravity);
                var shooting = new ShootingProperties(new ShootingProperties(2, 45.5f, 0.25f, 0.5f, 3, 1.5f, 0.75f, 1.25f, 12.5f, true, 10.5f).ToString());
                Assert.Equal(45.5f, shooting.shooting_FireSpreadAngle);
                Assert.Equal(10.5f, shooting.shooting_FireSpreadStartAngle);
            }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
        }

        // SceneData with its two download managers and failure handler, as the editor's first scene holds them
        internal static SceneData AddSceneData(List<GameObject> made)
        {
            GameObject Child(string name) { var go = new GameObject(name); made.Add(go); return go; }
            GameObject download = Child("DownloadManager"), background = Child("BackgroundDownloadManager"), failure = Child("DownloadFailureHandler");
            download.AddComponent<AssetBundleDownloadManager>();
            background.AddComponent<AssetBundleDownloadManager>();
            failure.AddComponent<DownloadFailureHandler>().DownloadManagerGameObject = download;
            GameObject data = Child("SceneData");
            data.SetActive(false);                // Awake reads the inspector values
            SceneData scene = data.AddComponent<SceneData>();
            scene.DownloadManager = download;
            scene.BackgroundDownloadManager = background;
            scene.DownloadFailureHandlerGameObject = failure;
            data.SetActive(true);
            return scene;
        }

        internal static void StepUntil(Func<bool> done)
        {
            for (DateTime end = DateTime.Now + ServerFixture.Wait; !done() && DateTime.Now < end; System.Threading.Thread.Sleep(1)) Player.Step();
            Assert.True(done());
        }
    }
}
