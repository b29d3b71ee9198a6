using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Xml;
using A2m.Server;
using Xunit;

namespace Game.Tests
{
    // The level editor's two steps that run without the host: a placed object's attributes are clones of its
    // prefab's (DraraRexMapGUI.NewObject), and Play sends the edited level to the server (RoomManager: level.playUser).
    [Collection("Engine")]
    public class UserLevelTests
    {
        // an enemy's enum attribute, cloned as a placed object's is, is saved with its enum type and loads back
        [Fact]
        public void ClonedEnumAttributeIsSavedWithItsTypeAndLoadsBack()
        {
            IComponentAttribute prefabs = new AttributeEnum("EnemyScalingType") { Data = EnemyScalingType.EnemyTypeScaling };
            var placed = (IComponentAttribute)prefabs.Clone();

            XmlNode saved = placed.ToXmlNode(new XmlDocument(), null);
            Assert.Equal("EnemyScalingType", saved.Attributes["specificType"]?.Value);
            var loaded = new AttributeEnum("EnemyScalingType");
            loaded.FromXmlNode(saved);
            Assert.Equal(EnemyScalingType.EnemyTypeScaling, loaded.Data);
        }

        // a saved enum attribute whose member was renamed since loads as no value, and the level saves again with it
        [Fact]
        public void EnumAttributeOfARenamedMemberSavesAgainAsNoValue()
        {
            var saved = new XmlDocument();
            saved.LoadXml("<item name=\"EnemyScalingType\" type=\"System.Enum\" specificType=\"EnemyScalingType\">EnemyOldScaling</item>");
            var loaded = new AttributeEnum("EnemyScalingType");
            loaded.FromXmlNode(saved.DocumentElement);
            Assert.Null(loaded.Data);

            var again = new AttributeEnum("EnemyScalingType");
            again.FromXmlNode(loaded.ToXmlNode(new XmlDocument(), null));
            Assert.Null(again.Data);
        }

        // the attributes panel keeps each of a placed enemy's attributes as typed text, its Color and enum as its vectors (ObjectAttributesEditor.ComponentEditor, every pass)
        [Fact]
        public void EveryAttributeOfAnEnemyIsEditedAsText()
        {
            var enemy = new UnityEngine.GameObject("ENM_Hamster");
            enemy.SetActive(false);
            try
            {
                foreach (IComponentAttribute attr in enemy.AddComponent<EnemyController>().Attributes.Values)
                {
                    var field = new EditableAsStringAttribute(attr);
                    field.UpdateStringIntermediate(field.StringValue);
                    Assert.Equal(StringConversion.ToString(attr.Data), field.StringValue);
                }
            }
            finally { UnityEngine.Object.DestroyImmediate(enemy); }
        }

        // the panel's OK writes an edited enum, colour and vector back to the enemy's attributes; a mistyped enum name keeps the value
        [Fact]
        public void EditedEnumColourAndVectorAttributesAreWrittenBack()
        {
            var enemy = new UnityEngine.GameObject("ENM_Hamster");
            enemy.SetActive(false);
            try
            {
                var attrs = enemy.AddComponent<EnemyController>().Attributes;
                foreach (var (name, text) in new[] { ("EnemyScalingType", "EnemyTypeScaling"), ("EnemyDisplayNameColor", "RGBA(1, 0, 0, 1)"),
                    ("EnemyDisplayNamePosition", "(1, 2, 3)"), ("EnemyScalingType", "EnemyTypeScalin") })
                {
                    var field = new EditableAsStringAttribute(attrs[name]);
                    field.UpdateStringIntermediate(text);
                    field.ApplyStringToAttribute();
                }
                Assert.Equal(EnemyScalingType.EnemyTypeScaling, attrs["EnemyScalingType"].Data);
                Assert.Equal(new UnityEngine.Color(1, 0, 0, 1), attrs["EnemyDisplayNameColor"].Data);
                Assert.Equal(new UnityEngine.Vector3(1, 2, 3), attrs["EnemyDisplayNamePosition"].Data);
            }
            finally { UnityEngine.Object.DestroyImmediate(enemy); }
        }

        // the server enters the played level at its data's spawn point (the lowest index) and walks its data's enemies with their saved health
        [Fact]
        public void PlayedUserLevelIsEnteredAtItsSpawnPointWithItsEnemies()
        {
            const string level = "<LEdata version=\"1.02\"><LoadUnit name=\"Unit\" x=\"0\" y=\"0\"><Plane name=\"Plane0\">"
                + "<GameObject name=\"Spawn point\">"
                + "<item name=\"Spawn point\" x=\"9\" y=\"4\" z=\"0\" id=\"20\"><component name=\"SpawnPoint\"><item name=\"Index\" type=\"System.Int32\">7</item></component></item>"
                + "<item name=\"Spawn point\" x=\"5\" y=\"2\" z=\"0\" id=\"14\"><component name=\"SpawnPoint\"><item name=\"Index\" type=\"System.Int32\">2</item></component></item>"
                + "</GameObject><GameObject name=\"ENM_Hamster\"><item name=\"ENM_Hamster\" x=\"6\" y=\"1\" z=\"0\" id=\"15\">"
                + "<component name=\"InterObjStatus\"><item name=\"MaxHealth\" type=\"System.Int32\">30</item></component></item></GameObject>"
                + "<GameObject name=\"TerrainCubeGrass\"><item code=\"500\" x=\"6\" y=\"0\" z=\"0\" /></GameObject>"
                + "</Plane></LoadUnit></LEdata>";
            using (var server = new ServerFixture("tester", "tester1"))
            {
                var levels = GameGlobals.ExtLevelEditor;
                string room = null;
                var play = new ManualResetEventSlim();
                ExtLevelEditor.OnPlayLevelDelegate onPlay = (error, roomId, name) => { room = error + "|" + name; play.Set(); };
                levels.OnPlayLevel += onPlay;
                try
                {
                    server.LoginAndChoose("Zanana");
                    levels.PlayUserLevel("test_leveled_room", Encoding.UTF8.GetBytes(level));
                    Assert.True(play.Wait(ServerFixture.Wait));
                    Assert.Equal("|test_leveled_room", room);
                    lock (server.World.Lock)
                    {
                        JsonObject character = server.World.Sessions.Single(s => s.Character != null).Character;
                        Assert.Equal(5f, (float)character["x"]);
                        Assert.Equal(2f, (float)character["y"]);
                        Assert.Equal("LV_CRS_townsquare01", (string)character["lastLevel"]);   // no level to come back to
                        JsonArray enemies = server.World.Data["levelEnemies"]["test_leveled_room"].AsArray();
                        Assert.Equal("15@6,1 hp 30", string.Join(" ", enemies.Select(e => (string)e["id"] + "@" + (float)e["x"] + "," + (float)e["y"] + " hp " + (int)e["hp"])));
                    }
                }
                finally
                {
                    levels.OnPlayLevel -= onPlay;
                }
            }
        }
    }
}
