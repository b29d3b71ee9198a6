/*
 * Drives a logged-in client from starting its character's level to playing it, and checks that
 * name tags are sized from their own name's texture. The first test subscribes to ExtLevelEditor's
 * start and play events and the connection manager's join event, and each handler signals a
 * ManualResetEventSlim that the test waits on for up to ServerFixture.Wait. The handlers are
 * removed in finally, because ExtLevelEditor and ConnectionManager are held in GameGlobals and
 * outlive the test. The second test swaps in its own TextProcessor and restores the previous one
 * afterwards.
 */
using System.Linq;
using System.Threading;
using A2m.Server;
using Xunit;

namespace Game.Tests
{
    // Level play: the chosen character's level is started (ServerManager loads it on OnStartLevel),
    // then played: the client joins the level's room.
    [Collection("Engine")]
    public class LevelEntryTests
    {
        [Fact]
        public void ChosenCharacterStartsAndJoinsItsLastLevel()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                var levels = GameGlobals.ExtLevelEditor;
                string started = null, room = null;
                var start = new ManualResetEventSlim();
                var play = new ManualResetEventSlim();
                var joined = new ManualResetEventSlim();
                // The error and the level name are joined with a '|' so that one string assertion
                // checks both; an empty error leaves a leading '|'.
                ExtLevelEditor.OnStartLevelDelegate onStart = (error, level, surrounding) => { started = error + "|" + level; start.Set(); };
                // The room id is reduced to roomId > 0, so the assertion checks only that a
                // positive id came back, not its value.
                ExtLevelEditor.OnPlayLevelDelegate onPlay = (error, roomId, name) => { room = error + "|" + name + "|" + (roomId > 0); play.Set(); };
                ConnectionManager.OnJoinRoomDelegate onJoin = () => joined.Set();
                levels.OnStartLevel += onStart;
                levels.OnPlayLevel += onPlay;
                try
                {
                    server.LoginAndChoose("Zanana");
                    Assert.True(start.Wait(ServerFixture.Wait));
                    Assert.Equal("|LV_CRS_townsquare01", started);

                    GameGlobals.ConnectionManager.OnJoinRoom += onJoin;   // after the login's lobby join
                    levels.StartPlayLevel();
                    Assert.True(play.Wait(ServerFixture.Wait));
                    Assert.Equal("|LV_CRS_townsquare01|True", room);
                    // The play answer and the room join arrive through different events, so both
                    // are awaited before the active room's name is read.
                    Assert.True(joined.Wait(ServerFixture.Wait));
                    Assert.Equal("LV_CRS_townsquare01", GameGlobals.Connection.GetActiveRoom().GetName());
                }
                finally
                {
                    levels.OnStartLevel -= onStart;
                    levels.OnPlayLevel -= onPlay;
                    GameGlobals.ConnectionManager.OnJoinRoom -= onJoin;
                }
            }
        }

        // The avatars of the room get their name tags (RoomManager.UpdateNameTag): each tag's quad is as wide as its
        // own name's texture, a longer name's too after a shorter one's.
        [Fact]
        public void EachNameTagIsAsWideAsItsName()
        {
            var texts = new UnityEngine.GameObject("TextProcessor");
            // Kept inactive so that the added TextProcessor's Awake is held back while its Fonts
            // are set by hand; the object is never activated here.
            texts.SetActive(false);
            TextProcessor previous = GameFlow.TextProcessor;
            GameFlow.TextProcessor = texts.AddComponent<TextProcessor>();
            // Five fonts, each with a material built from a null shader, give the processor a font
            // list to draw the names without loading font assets.
            GameFlow.TextProcessor.Fonts = Enumerable.Range(0, 5).Select(i => new UnityEngine.Font { material = new UnityEngine.Material((UnityEngine.Shader)null) }).ToList();
            try
            {
                // A short name comes before a longer one, so a tag that kept the previous tag's
                // width would fail on the second name.
                foreach (string name in new[] { "Bo", "Bartholomew" })
                {
                    var avatar = new UnityEngine.GameObject("MA#" + name);
                    CharactersHelper.AddNameTagMeshDebug(avatar, new UnityEngine.Material((UnityEngine.Shader)null), name, UnityEngine.Color.white, 1, CharactersHelper.DefaultNameTagOffset, null, null, null);
                    UnityEngine.Transform tag = avatar.transform.FindChild(CharactersHelper.GetNameTagObjectName());
                    int width = tag.GetComponent<UnityEngine.MeshRenderer>().material.mainTexture.width;
                    // Example: a texture 64 pixels wide must give a mesh half-width (extents.x) of
                    // 0.64, compared to four decimal places.
                    Assert.Equal(width * 0.01f, tag.GetComponent<UnityEngine.MeshFilter>().sharedMesh.bounds.extents.x, 4);
                    UnityEngine.Object.DestroyImmediate(avatar);
                }
            }
            finally
            {
                // The global is restored even when an assertion fails, so later tests see the
                // earlier processor.
                GameFlow.TextProcessor = previous;
                UnityEngine.Object.DestroyImmediate(texts);
            }
        }
    }
}
