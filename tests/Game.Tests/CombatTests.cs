using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using A2m.Server;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    // Level play through the client library and the server stand-in: the players' sync events reach the others in
    // the room, a weapon used from the hotbar hits the enemy the server finds in its range, the level's objects
    // answer the trigger events sent for them from the level's state, and the stock level's spawn points have indexes.
    [Collection("Engine")]
    public class CombatTests
    {
        // the game's own connection logs in, chooses Zanana and joins the level's room; its sync events are recorded
        internal static Synchronizer EnterLevel(ServerFixture server, BlockingCollection<string> received)
        {
            QuestTests.EnterTownSquare(server);
            var sync = new Synchronizer(GameGlobals.Connection);
            sync.OnSyncState += e => received.Add(e);
            GameGlobals.ExtLevelEditor.RequestLevelState();   // the level is built: the enemies start
            return sync;
        }

        // the next event of the given type for the target, skipping the others (the enemies' walks)
        internal static string[] Next(BlockingCollection<string> received, string target, int type)
        {
            DateTime until = DateTime.UtcNow + ServerFixture.Wait;
            while (received.TryTake(out string events, until - DateTime.UtcNow))
                foreach (string e in events.Split(new[] { '!' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] f = e.Split('&');
                    if (f[0] == target && f[1] == type.ToString()) return f;
                }
            return null;
        }

        // the stock level's spawn point carries its index, so the level editor saves the level (LEData.ValidateSpawnPoints), and its size holds
        // its objects, so the level that the editor's Play sends (LEData.Serialize) keeps the size its scene was built for
        [Fact]
        public void StockLevelSpawnPointsHaveTheirIndexesAndItsSizeHoldsItsObjects()
        {
            var managers = new List<GameObject>();
            using (var server = new ServerFixture("tester", "tester1"))
            try
            {
                Configuration.UpdateProperties(false, new SortedDictionary<string, string> { { "asset.bundle", new Uri(Path.Combine(AppContext.BaseDirectory, "www", "Bundles")).AbsoluteUri } });
                SceneData scene = LevelEditorTests.AddSceneData(managers);
                Player.Step();
                server.LoginAsTheGameDoes(true);     // the prefab library
                LevelEditorTests.StepUntil(() => scene.SceneDataReady);
                var stock = new LEData(scene.LevelData.PrefabLibs);
                stock.Load(Path.Combine(AppContext.BaseDirectory, "run", "Resources", "LevelXML", "LV_CRS_townsquare01.xml"));
                Assert.Equal(2, stock.GetAllObjectsOfPrefabNameInAllPlanes("Spawn point").Count);
                Assert.Equal(LEData.ValidationSpawnPointError.NoError, stock.ValidateSpawnPoints());
                string size = stock.NumberOfLoadUnitsX + "x" + stock.NumberOfLoadUnitsY;
                stock.Serialize();
                Assert.Equal(size, stock.NumberOfLoadUnitsX + "x" + stock.NumberOfLoadUnitsY);
            }
            finally { managers.ForEach(UnityEngine.Object.DestroyImmediate); }
        }

        [Fact]
        public void SyncEventsOfOnePlayerReachTheOtherPlayerInTheRoomOnly()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                var ownEvents = new BlockingCollection<string>();
                Synchronizer zanana = EnterLevel(server, ownEvents);
                var other = new GameClient(null);
                var otherEvents = new BlockingCollection<string>();
                var ready = new ManualResetEventSlim();
                other.onConnection += (ok, error) => other.Login("game", "friend", "friend1");
                other.onJoinRoom += room => { if (room.GetName() == "lobby") { other.Send("character.select", "name", "Kibo"); other.Send("level.play"); } else ready.Set(); };
                Synchronizer kibo = null;
                try
                {
                    other.Connect("127.0.0.1", server.Port);
                    Assert.True(ready.Wait(ServerFixture.Wait));
                    kibo = new Synchronizer(other);
                    kibo.OnSyncState += e => otherEvents.Add(e);

                    const string walk = "Zanana&2&1.5&i0&f5.25&f2&f0&f7.5&f0&f0&i1!";
                    zanana.SendState(walk);
                    Assert.True(otherEvents.TryTake(out string got, ServerFixture.Wait));
                    Assert.Equal(walk, got);
                    Assert.Null(Next(ownEvents, "Zanana", 2));   // a player does not get its own events back
                }
                finally
                {
                    zanana.Dispose();
                    kibo?.Dispose();
                    other.Dispose();
                }
            }
        }

        // an enemy's action built from its fields reads back, after its way over the wire, the behaviour, target, direction and
        // awareness that AIController takes from it
        [Fact]
        public void AIDoEventBuiltFromItsFieldsReadsBackAfterTheWire()
        {
            var sent = new AIDo_SyncEvent("ENM_1", 2f, 1f, 2f, 1.5f, 3, "Death", 7f, 8f, -1, true, 0);
            string[] fields = sent.EncodeData().Split('&');
            var wire = new SyncEvent(fields[0], SyncEvent.EventType.AIDo, 2f);
            wire.DecodeData(fields);
            var got = new AIDo_SyncEvent(wire);
            Assert.Equal("3 Death 7 8 -1 True", got.Sync_BehaviorId + " " + got.Sync_BehaviorArgs + " " + got.Sync_TargetPosX + " " + got.Sync_TargetPosY + " " + got.SyncInit_Dir + " " + got.Sync_AwareMode);
        }

        // a player entering the room later counts the same room time as the one already in it, so that the events that
        // each stamps on its clock are played by the other as they come (EventController holds an event until its time)
        [Fact]
        public void PlayersEnteringTheRoomApartCountTheSameRoomTime()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                Synchronizer zanana = EnterLevel(server, new BlockingCollection<string>());
                var other = new GameClient(null);
                var ready = new ManualResetEventSlim();
                other.onConnection += (ok, error) => other.Login("game", "friend", "friend1");
                other.onJoinRoom += room => { if (room.GetName() == "lobby") { other.Send("character.select", "name", "Kibo"); other.Send("level.play"); } else ready.Set(); };
                Synchronizer kibo = null;
                try
                {
                    Thread.Sleep(1500);
                    other.Connect("127.0.0.1", server.Port);
                    Assert.True(ready.Wait(ServerFixture.Wait));
                    kibo = new Synchronizer(other);
                    Assert.True(SpinWait.SpinUntil(() => zanana.Clock.IsSynchronized && kibo.Clock.IsSynchronized, ServerFixture.Wait));
                    Assert.InRange(zanana.Clock.GetTime() - kibo.Clock.GetTime(), -0.2, 0.2);
                }
                finally
                {
                    zanana.Dispose();
                    kibo?.Dispose();
                    other.Dispose();
                }
            }
        }

        [Fact]
        public void WeaponHitLowersTheEnemyHealthByItsDamageAndTheSecondKills()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                var events = new BlockingCollection<string>();
                Synchronizer sync = EnterLevel(server, events);
                try
                {
                    // slot 1 holds the equipped chickenZapper1: damage 12, range 3
                    GameGlobals.HotbarHandler.UseHotbarItem(1, GameGlobals.Connection.myUserId, 30f, 1f, 0f);   // far from the hamster (20..24)
                    GameGlobals.HotbarHandler.UseHotbarItem(1, GameGlobals.Connection.myUserId, 22f, 1f, 0f);
                    Assert.Equal("i20", Next(events, "3", 25)[3]);   // the hamster's health as the level is entered
                    string[] hit = Next(events, "3", 25);   // AiHealth: health, damage, resistance, resisted, origin, suicide, show numbers
                    Assert.NotNull(hit);
                    Assert.Equal(new[] { "i8", "i12", "i0", "i0", "sZanana" }, hit.Skip(3).Take(5));   // the miss at 30 did nothing

                    GameGlobals.HotbarHandler.UseHotbarItem(1, GameGlobals.Connection.myUserId, 22f, 1f, 0f);
                    Assert.Equal("i0", Next(events, "3", 25)[3]);
                    string[] death = Next(events, "3", 31);   // AIDie: loot item prefab, quantity, loot, killed by
                    Assert.Equal("sZanana", death[6]);
                    lock (server.World.Lock)
                        Assert.Equal(4, (int)server.World.Sessions.Single(s => s.Character != null).Character["inventory"].AsArray().First(i => (int)i["id"] == 1747259468)["count"]);   // the hamster's loot: one more
                }
                finally { sync.Dispose(); }
            }
        }

        // The spider boss's first update sends a boss already at zero health (joined after the kill) into its death; a boss
        // seen alive then and killed in play dies by its retreat state alone, not a second time from that check.
        [Fact]
        public void SpiderBossKilledInPlayIsNotSentIntoItsDeathAgain()
        {
            var boss = new GameObject("Boss");
            boss.SetActive(false);   // its Start needs the boss's model; the test sets what Update reads
            var body = new GameObject("Body");
            var rope = new GameObject("Rope");
            try
            {
                System.Reflection.BindingFlags field = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
                boss.AddComponent<BoxCollider>();
                AnimationController animation = boss.AddComponent<AnimationController>();
                InterObjStatus status = boss.AddComponent<InterObjStatus>();
                AIStateSpiderRetreat retreat = boss.AddComponent<AIStateSpiderRetreat>();
                SpiderBossController spider = boss.AddComponent<SpiderBossController>();
                SkinnedMeshRenderer renderer = body.AddComponent<SkinnedMeshRenderer>();
                renderer.enabled = false;
                typeof(SpiderBossController).GetField("_enemy", field).SetValue(spider, boss.AddComponent<EnemyController>());
                typeof(SpiderBossController).GetField("_interObjStatus", field).SetValue(spider, status);
                typeof(SpiderBossController).GetField("_renderer", field).SetValue(spider, renderer);
                typeof(SpiderBossController).GetField("_flashableObject", field).SetValue(spider, new FlashableObject());
                MeshRenderer ropeRenderer = rope.AddComponent<MeshRenderer>();
                ropeRenderer.material = new Material((Shader)null);
                typeof(SpiderBossController).GetField("_ropeRenderer", field).SetValue(spider, ropeRenderer);
                typeof(SpiderBossController).GetField("_ropeTransform", field).SetValue(spider, rope.transform);
                typeof(AIStateSpiderRetreat).GetField("_spiderController", field).SetValue(retreat, spider);
                typeof(AIState).GetField("_animationController", field).SetValue(retreat, animation);

                status.Health = 5;
                spider.Update();   // joined alive
                status.Health = 0;
                spider.Update();   // killed in play
                Assert.False(renderer.enabled);
                Assert.Equal(0f, boss.transform.position.z);   // not scooted to its death place
            }
            finally
            {
                foreach (var go in new[] { boss, body, rope }) UnityEngine.Object.DestroyImmediate(go);
            }
        }

        [Fact]
        public void CollectibleIsTakenOnceAndChestGivesItsItem()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                var events = new BlockingCollection<string>();
                Synchronizer sync = EnterLevel(server, events);
                var cash = new BlockingCollection<int>();
                CharacterInfoHandler.OnUpdateCashDelegate onCash = (c, z) => cash.Add(c);
                GameGlobals.CharacterHandler.OnUpdateCash += onCash;
                try
                {
                    // the banana (15): the collector's Trigger_SyncEvent (success, triggered by, activate) is answered with the pick-up, 5 bananas more
                    sync.SendState("15&23&2&i0&sZanana&i1!");
                    Assert.Equal(new[] { "i1", "sZanana", "i1" }, Next(events, "15", 23).Skip(3));
                    Assert.True(cash.TryTake(out int bananas, ServerFixture.Wait));
                    Assert.Equal(505, bananas);
                    sync.SendState("15&23&3&i0&sZanana&i1!");
                    Assert.False(cash.TryTake(out bananas, TimeSpan.FromSeconds(1)));   // already taken

                    // the chest (16) opens for the one who held the key and gives its item
                    sync.SendState("16&23&4&i0&sZanana&i1!");
                    Assert.Equal(new[] { "i1", "sZanana", "i1" }, Next(events, "16", 23).Skip(3));
                    lock (server.World.Lock)
                        Assert.Equal(4, (int)server.World.Sessions.Single(s => s.Character != null).Character["inventory"].AsArray().First(i => (int)i["id"] == 1747259468)["count"]);
                }
                finally
                {
                    GameGlobals.CharacterHandler.OnUpdateCash -= onCash;
                    sync.Dispose();
                }
            }
        }
    }
}
