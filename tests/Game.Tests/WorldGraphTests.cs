using System.IO;
using System.Linq;
using A2m.Server;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // World map: routes between levels over the portals of the world graph.
    [Collection("Engine")]
    public class WorldGraphTests
    {
        private const string Xml =
            "<levels>" +
            "<level id='1' name='Town'><portal tolevel_id='2' goid='10'/><portal tolevel_id='4' goid='30'/></level>" +
            "<level id='2' name='Forest'><portal tolevel_id='3' goid='20'/></level>" +
            "<level id='3' name='Cave'/>" +
            "<level id='4' name='Beach'><portal tolevel_id='5' goid='40'/><portal tolevel_id='3'/></level>" +
            "<level id='5' name='Reef'><portal tolevel_id='3' goid='50'/></level>" +
            "</levels>";

        [Theory]
        [InlineData(1, 3, "3:20 2:10 1:-1")]  // shortest route, destination first, start node last
        [InlineData(2, 2, "2:-1")]            // already there
        [InlineData(3, 1, null)]              // no way back: no route
        [InlineData(4, 3, "3:50 5:40 4:-1")]  // a portal without goid is not in the graph
        public void SearchFindsTheShortestRoute(int from, int to, string expected)
        {
            var graph = new GameObject("WorldGraph").AddComponent<WorldGraphXML>();
            graph.ReadDescriptionXml(Xml);

            var route = graph.Search(from, to);

            Assert.Equal(expected, route == null ? null : string.Join(" ", route.Select(n => n.ToLevelID + ":" + n.PortalID)));
            Object.DestroyImmediate(graph.gameObject);
        }

        // A tribe's row of the idols window: a second press on its selected button (asking to show it again) closes it, its
        // trail list hidden with the collapsed row, arrow and selection.
        [Fact]
        public void ASecondPressOnATribeRowHidesItsTrails()
        {
            var root = new GameObject("Tribe");
            root.SetActive(false);
            try
            {
                ConfirmationWindowTests.Widget<UIContainer>(root);
                GameObject Child(string name, string parent) { var go = new GameObject(name); go.transform.parent = parent == null ? root.transform : root.transform.Find(parent); return go; }
                Child("0_TribeTitleBackground", null);
                foreach (string label in new[] { "1_TB_Name", "2_TB_Idols", "3_TB_Arrow" })
                    ConfirmationWindowTests.Widget<UILabel>(Child(label, "0_TribeTitleBackground"));
                UIContainer list = ConfirmationWindowTests.Widget<UIContainer>(Child("1_TrailsList", null));
                GameObject trails = Child("Trails", "1_TrailsList");
                ConfirmationWindowTests.Widget<UIScrollViewContainer>(trails);
                UIButton button = ConfirmationWindowTests.Widget<UIButton>(Child("Button", "0_TribeTitleBackground"));
                UIIdolTribeItem item = root.AddComponent<UIIdolTribeItem>();
                item.IdolTrailScrollView = trails;
                item.TribeButton = button;
                root.SetActive(true);   // awake, not started: the trail rows are not what is looked at

                root.SendMessage("ShowDropDownList", true);
                Assert.True(list.GetDisplay() && button.IsSelected());
                root.SendMessage("ShowDropDownList", true);
                Assert.False(button.IsSelected());
                Assert.False(list.GetDisplay());
            }
            finally { Object.DestroyImmediate(root); }
        }

        // The shipped world graph's Crossroads levels stand under the tribe that the map's Crossroads tab has (the code reads
        // "Crossroads" as GuardianKnight, a tab that the map's lock leaves enabled), and a nonmember enters them without the
        // members-only window.
        [Fact]
        public void CrossroadsLevelsHaveTheMapsCrossroadsTribeAndAreOpenToNonmembers()
        {
            var graph = new GameObject("WorldGraph").AddComponent<WorldGraphXML>();
            graph.ReadDescriptionXml(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "run", "Resources", "XML", "world_graph.xml")));
            GameGlobals.ConnectionManager.Logout();   // the client's handlers, which the HUD's toasters subscribe to
            var hud = new GameObject("HUD");
            hud.SetActive(false);
            HUDWindow window = hud.AddComponent<HUDWindow>();
            WorldGraphXML graphBefore = GameFlow.WorldGraph;
            string levelBefore = GameFlow.LevelName;
            try
            {
                GameFlow.WorldGraph = graph;
                foreach (string level in new[] { "LV_CRS_townsquare01", "LV_CRS_highway01", "LV_OUT_House01" })
                {
                    Assert.Equal(TribeType.GuardianKnight, graph.GetInfoLevel(level).Tribe);
                    GameFlow.LevelName = level;
                    Assert.False(window.HandleNonmembersInTribeAreas());
                }
            }
            finally
            {
                GameFlow.WorldGraph = graphBefore;
                GameFlow.LevelName = levelBefore;
                ConfirmationWindowTests.Unsubscribe(window.ToasterEventsProxy);
                Object.DestroyImmediate(hud);
                Object.DestroyImmediate(graph.gameObject);
            }
        }
    }
}
