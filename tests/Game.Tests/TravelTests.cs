using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using A2m.Server;
using Xunit;

namespace Game.Tests
{
    // Travel: fast travel, the rooms of a level, portals, the minigames' results and the house, through
    // the client library against the server stand-in (its levels, portals and rooms come from data.json).
    [Collection("Engine")]
    public class TravelTests
    {
        private static readonly ExtLevelEditor Levels = GameGlobals.ExtLevelEditor;

        // Waits for the next level.start (its level, or the travel error), then plays it; returns the level and the room entered.
        private static string Travel(Action go)
        {
            string started = null, room = null;
            var start = new ManualResetEventSlim();
            var play = new ManualResetEventSlim();
            ExtLevelEditor.OnStartLevelDelegate onStart = (error, level, surrounding) => { started = string.IsNullOrEmpty(error) ? level : "error " + error; start.Set(); };
            ExtLevelEditor.OnTravelErrorDelegate onError = code => { started = "error " + code; start.Set(); };
            ExtLevelEditor.OnPlayLevelDelegate onPlay = (error, roomId, name) => { room = name; play.Set(); };
            Levels.OnStartLevel += onStart;
            Levels.OnTravelError += onError;
            Levels.OnPlayLevel += onPlay;
            try
            {
                go();
                Assert.True(start.Wait(ServerFixture.Wait));
                if (started.StartsWith("error")) return started;
                Levels.StartPlayLevel();
                Assert.True(play.Wait(ServerFixture.Wait));
                return started + "|" + room;
            }
            finally
            {
                Levels.OnStartLevel -= onStart;
                Levels.OnTravelError -= onError;
                Levels.OnPlayLevel -= onPlay;
            }
        }

        private static void Enter(ServerFixture server)
        {
            Travel(() => server.LoginAndChoose("Zanana"));
        }

        private static JsonObject Zanana(ServerFixture server)
        {
            JsonObject account;
            lock (server.World.Lock) return (JsonObject)server.World.FindCharacter("Zanana", out account).DeepClone();
        }

        private static bool WaitFor(Func<bool> done)
        {
            DateTime end = DateTime.UtcNow + ServerFixture.Wait;
            while (!done() && DateTime.UtcNow < end) Thread.Sleep(20);
            return done();
        }

        [Fact]
        public void FastTravelGoesToThePortalsLevel()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                Enter(server);
                Assert.Equal("LV_CRS_highway01|LV_CRS_highway01.1", Travel(() => Levels.FastTravel(1, 42)));
                Assert.Equal("LV_CRS_highway01", Zanana(server)["lastLevel"].ToString());
                // entered again (as the client reloads its level after a refused change): the player is not counted in the room it leaves
                Assert.Equal("LV_CRS_highway01|LV_CRS_highway01.1", Travel(() => Levels.FastTravel(1, 42)));
            }
        }

        [Fact]
        public void RoomsOfATrailAreListedAndThePickedOneIsEntered()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                Enter(server);
                Travel(() => Levels.FastTravel(1, 42));
                RoomInstanceList list = null;
                var listed = new ManualResetEventSlim();
                ExtLevelEditor.OnGetRoomInstanceListDelegate onList = (player, rooms) => { list = rooms; listed.Set(); };
                Levels.OnGetRoomInstanceList += onList;
                try
                {
                    Levels.GameGetRoomInstanceList();
                    Assert.True(listed.Wait(ServerFixture.Wait));
                }
                finally { Levels.OnGetRoomInstanceList -= onList; }
                var rooms = list.roomInstanceList.Values.Cast<RoomInstanceInfo>().OrderBy(r => r.RoomName).ToList();
                Assert.Equal(new[] { "LV_CRS_highway01.1:1", "LV_CRS_highway01.2:0" }, rooms.Select(r => r.RoomName + ":" + r.TotalPopulation));
                Assert.Equal("LV_CRS_highway01|LV_CRS_highway01.2", Travel(() => Levels.GameSelectRoomInstance(101, "LV_CRS_highway01", 1, "LV_CRS_highway01.2")));
                // a room of another level is refused
                Assert.Equal("error 1", Travel(() => Levels.GameSelectRoomInstance(101, "LV_CRS_highway01", 1, "LV_WLD_highway01.2")));
            }
        }

        // walking off the Crossroads trail's ground falls into its kill zone, which brings the avatar back to the trail's spawn
        [Fact]
        public void AFallOffTheTrailIsBroughtBackToItsSpawn()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                Enter(server);
                Travel(() => Levels.FastTravel(1, 42));
                var events = new System.Collections.Concurrent.BlockingCollection<string>();
                var sync = new Synchronizer(GameGlobals.Connection);
                sync.OnSyncState += e => events.Add(e);
                try
                {
                    sync.SendState("Zanana&2&1&i0&f-1&f2&f0&f0&f0&f0&i1!Zanana&2&2&i0&f-1&f-12&f0&f0&f0&f0&i1!");
                    Assert.Equal(new[] { "f2", "f2", "i0" }, CombatTests.Next(events, "Zanana", 34).Skip(3));
                }
                finally { sync.Dispose(); }
            }
        }

        [Fact]
        public void PortalInfosNameTheDestinationAndAPortalsTriggerTravels()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                Enter(server);
                var infos = new List<PortalInfos>();
                var got = new CountdownEvent(2);
                GameGlobals.DescriptionHandlerInfo.RequestPortalInfos("42", 1, "test", p => { infos.Add(p); got.Signal(); });
                GameGlobals.DescriptionHandlerInfo.RequestPortalInfos("99", 1, "test", p => { infos.Add(p); got.Signal(); });
                Assert.True(got.Wait(ServerFixture.Wait));
                Assert.Equal("LV_CRS_highway01/False", infos.Single(p => p.GoID == 42).Destination + "/" + infos.Single(p => p.GoID == 42).IsLocked);
                Assert.True(infos.Single(p => p.GoID == 99).IsLocked);   // no portal of that id in the level
                var sync = new Synchronizer(GameGlobals.Connection);
                try
                {
                    string use = new Trigger_SyncEvent("42", 1f, false, string.Empty, true).EncodeData();
                    Assert.Equal("LV_CRS_highway01|LV_CRS_highway01.1", Travel(() => sync.SendState(use)));
                }
                finally { sync.Dispose(); }
            }
        }

        // The Wild trail is a members' area: its portal asks for membership, which an unpaid account lacks, so it is locked to it.
        [Fact]
        public void TheWildTrailsPortalIsMembersOnlyAndLockedWithoutMembership()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                Enter(server);
                PortalInfos infos = null;
                var got = new ManualResetEventSlim();
                GameGlobals.DescriptionHandlerInfo.RequestPortalInfos("21", 2, "test", p => { infos = p; got.Set(); });
                Assert.True(got.Wait(ServerFixture.Wait));
                Assert.Equal("LV_WLD_highway01 True True", infos.Destination + " " + infos.IsMemberOnly + " " + infos.IsLocked);
            }
        }

        // An unpaid account, an admin's too, is refused the members' level (level.start with the error, its level stays); billing's member enters it.
        [Fact]
        public void TheWildTrailIsEnteredWithMembershipOnly()
        {
            using (var server = new ServerFixture("friend", "friend1"))
            {
                Travel(() => server.LoginAndChoose("Kibo"));
                Travel(() => Levels.FastTravel(1, 42));
                var sync = new Synchronizer(GameGlobals.Connection);
                try
                {
                    string use = new Trigger_SyncEvent("21", 1f, false, string.Empty, true).EncodeData();
                    Assert.Equal("error members only", Travel(() => sync.SendState(use)));
                    server.World.SetPaidState("friend", true, 0, false);
                    Assert.Equal("LV_WLD_highway01|LV_WLD_highway01.1", Travel(() => sync.SendState(use)));
                }
                finally { sync.Dispose(); }
            }
        }

        // A refused level change keeps the room: the level that the client loads again is entered in the room it stood in.
        [Fact]
        public void ARefusedLevelChangeKeepsTheRoom()
        {
            using (var server = new ServerFixture("friend", "friend1"))
            {
                Travel(() => server.LoginAndChoose("Kibo"));
                Travel(() => Levels.FastTravel(1, 42));
                Travel(() => Levels.GameSelectRoomInstance(101, "LV_CRS_highway01", 1, "LV_CRS_highway01.2"));
                string room = null;
                var play = new ManualResetEventSlim();
                ExtLevelEditor.OnPlayLevelDelegate onPlay = (error, roomId, name) => { room = name; play.Set(); };
                var sync = new Synchronizer(GameGlobals.Connection);
                Levels.OnPlayLevel += onPlay;
                try
                {
                    Assert.Equal("error members only", Travel(() => sync.SendState(new Trigger_SyncEvent("21", 1f, false, string.Empty, true).EncodeData())));
                    Levels.StartPlayLevel();   // the client loads its level again
                    Assert.True(play.Wait(ServerFixture.Wait));
                }
                finally { Levels.OnPlayLevel -= onPlay; sync.Dispose(); }
                Assert.Equal("LV_CRS_highway01.2", room);
            }
        }

        // The world event's Go takes a player in another level to the event's level (the town square), at the event's place.
        [Fact]
        public void GoingToTheEventChangesToTheEventsLevel()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                Enter(server);
                Travel(() => Levels.FastTravel(1, 42));
                string answer = null;
                ExtLevelEditor.OnGoToEventSuccessDelegate onGo = (changeLevel, snap, levelId) => answer = changeLevel + " " + snap + " " + levelId;
                Levels.OnGoToEventSuccess += onGo;
                try
                {
                    Assert.Equal("LV_CRS_townsquare01|LV_CRS_townsquare01", Travel(() => Levels.GoToEvent()));
                }
                finally { Levels.OnGoToEventSuccess -= onGo; }
                Assert.Equal("True False 1", answer);
                JsonObject account;
                lock (server.World.Lock) Assert.Equal("36", server.World.FindCharacter("Zanana", out account)["x"].ToJsonString());   // at the event's place, not the spawn
            }
        }

        [Fact]
        public void MinigameResultsAreKeptOnTheCharacter()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                Enter(server);
                var handler = GameGlobals.MinigameHandler;
                handler.MonkeyBlastDistanceMsg(61);
                handler.MonkeyBlastDistanceMsg(17);   // shorter than the best: changes nothing
                handler.MonkeyBlastCompleteMsg(1, 0, 3, 0);
                handler.HoopGroupMsg(false, 1);
                handler.HoopGroupMsg(true, 2, "Hoops01");
                long best = -1;
                var answered = new ManualResetEventSlim();
                handler.OnMonkeyBlastFurthestDistanceReceived = d => { best = d; answered.Set(); };
                try
                {
                    handler.MonkeyBlastGetDistanceMsg();
                    Assert.True(answered.Wait(ServerFixture.Wait));
                }
                finally { handler.OnMonkeyBlastFurthestDistanceReceived = null; }
                Assert.Equal(61, best);
                JsonObject c = Zanana(server);
                Assert.Equal("1", c["blastScore"].ToString());
                Assert.Equal("{\"Hoops01\":1}", c["hoops"].ToJsonString());
                // the Monkey Blast board ranks the best distance, made now, against the seed's (Kibo's 1200) in every span
                Assert.NotNull(c["scoreTimes"]?["blastDistance"]);
                JsonObject board;
                lock (server.World.Lock) board = GameServer.Handlers.TopScores(server.World, 2);
                foreach (string span in new[] { "day", "week", "alltime" })
                    Assert.Equal("1200 1, 61 2", string.Join(", ", board["scores"][span].AsArray().Select(x => x["score"] + " " + x["rank"])));
            }
        }

        // A minigame's best time asked while the Monkey Blast distance is in flight is answered after it, and the next ask
        // is sent, not queued for ever.
        [Fact]
        public void ABestTimeAskedBehindTheMonkeyBlastDistanceIsAnsweredAndTheNextIsSent()
        {
            var graph = new UnityEngine.GameObject("WorldGraph").AddComponent<WorldGraphXML>();
            graph.ReadDescriptionXml("<levels><level id='5' name='MonkeyBlaster' level_type='MonkeyBlast'/><level id='7' name='Race' level_type='MAP_MINIGAME'/></levels>");
            WorldGraphXML graphBefore = GameFlow.WorldGraph;
            using (var server = new ServerFixture("tester", "tester1"))
            {
                Enter(server);
                int answers = 0;
                MinigameHandler.OnBestResultForLevelDelegate onBest = time => Interlocked.Increment(ref answers);
                GameGlobals.MinigameHandler.OnBestResultForLevel += onBest;
                try
                {
                    GameFlow.WorldGraph = graph;
                    GameFlow.QueueBestTimeRequest("MonkeyBlaster", null);
                    GameFlow.QueueBestTimeRequest("Race", null);   // queued behind the distance
                    Assert.True(WaitFor(() => answers == 1));
                    GameFlow.QueueBestTimeRequest("Race", null);
                    Assert.True(WaitFor(() => answers == 2));
                }
                finally
                {
                    GameGlobals.MinigameHandler.OnBestResultForLevel -= onBest;
                    GameFlow.WorldGraph = graphBefore;
                    UnityEngine.Object.DestroyImmediate(graph.gameObject);
                }
            }
        }

        [Fact]
        public void BoughtMonkeyBlastPlaysAreTheMaxForAThousandBananasWhenNoneAreLeft()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                Enter(server);
                JsonObject account;
                lock (server.World.Lock) server.World.FindCharacter("Zanana", out account)["cash"] = 1100;
                var handler = GameGlobals.MinigameHandler;
                var answers = new List<string>();
                MinigameHandler.OnGetAvailableGameTokensDelegate onTokens = (game, tokens, resetOn, success, source) => { lock (answers) answers.Add(source + " " + tokens + " " + success); };
                handler.OnGetAvailableGameTokens += onTokens;
                try
                {
                    handler.IncrementAvailableTokens("monkeyblast", MonkeyBlastManager.MAX_PLAYS);   // the day's 3 plays left: refused
                    for (int i = 0; i < 3; i++) handler.UseAvailableTokens("monkeyblast");
                    handler.IncrementAvailableTokens("monkeyblast", MonkeyBlastManager.MAX_PLAYS);
                    Assert.True(WaitFor(() => { lock (answers) return answers.Count == 5; }));
                }
                finally { handler.OnGetAvailableGameTokens -= onTokens; }
                Assert.Equal("Increment 3 False, Use 2 True, Use 1 True, Use 0 True, Increment 5 True", string.Join(", ", answers));
                Assert.Equal(100, GameGlobals.Connection.ClientState.Player.Character.Cash);
                Assert.Equal(100, (int)Zanana(server)["cash"]);
            }
        }

        [Fact]
        public void TheHouseKeepsWhatWasSavedAndShowsItOnTheNextVisit()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                Enter(server);
                var housing = GameGlobals.HousingHandler;
                List<KeyValuePair<string, HousingItem>> nodes = null;
                var init = new ManualResetEventSlim();
                HousingHandler.OnInitHousingLevelDelegate onInit = b => { nodes = b; init.Set(); };
                housing.OnInitHousingLevel += onInit;
                try
                {
                    Travel(() => Levels.FastTravel(2, 25));
                    Levels.RequestLevelState();   // the level is built: its state, then the house's nodes
                    Assert.True(init.Wait(ServerFixture.Wait));
                    Assert.Empty(nodes);
                    housing.SetNode("/51/7", 304422821, "");
                    housing.Save();
                    housing.SetNode("/51/8", 1747259468, "");   // not saved: dropped at the next visit
                    housing.Publish();
                    Assert.True(WaitFor(() => Zanana(server)["housePublished"]?.AsObject().Count == 1));
                    init.Reset();
                    Travel(() => Levels.FastTravel(4, 20));
                    Travel(() => Levels.FastTravel(2, 25));
                    Levels.RequestLevelState();   // the level is built: its state, then the house's nodes
                    Assert.True(init.Wait(ServerFixture.Wait));
                    Assert.Equal(new[] { "/51/7=304422821" }, nodes.Select(n => n.Key + "=" + n.Value.ItemId));
                }
                finally { housing.OnInitHousingLevel -= onInit; }
            }
        }
        // The house editor's keypad keys (HousingInputController: Keypad0-7, KeypadPlus/Minus) take an item-bar slot as a click
        // does: a slot without an icon (an empty slot, as the bar shows it) selects nothing and downloads nothing (popup 2106).
        [Fact]
        public void AKeypadKeyOnAnEmptyItemSlotDownloadsNothing()
        {
            var house = new UnityEngine.GameObject("House");
            house.SetActive(false);   // its Awake and Start build the rooms
            var empty = new UnityEngine.GameObject("EmptySlot2");
            var downloads = new List<string>();
            UnityEngine.Application.RegisterLogCallback((text, trace, type) => { if (text.StartsWith("Downloading Housing Item")) downloads.Add(text); });
            try
            {
                HousingManager manager = house.AddComponent<HousingManager>();
                manager.BasicFurnishings = new UnityEngine.GameObject[0];
                manager.CustomFurnishings = new[] { empty };
                manager.SelectItemFromInventory(null, 0);
                Assert.Empty(downloads);
            }
            finally
            {
                UnityEngine.Application.RegisterLogCallback(null);
                UnityEngine.Object.DestroyImmediate(house);
                UnityEngine.Object.DestroyImmediate(empty);
            }
        }

        // The house editor's cursor (HousingManager.GridSelection): a point on the seam of two floor cells (the mouse ray meets
        // world x 0, between the cells at -0.5 and 0.5) belongs to one of them, so a click there has a cell to place on.
        [Fact]
        public void APointOnTheSeamOfTwoFloorCellsSelectsOneCell()
        {
            var house = new UnityEngine.GameObject("House");
            house.SetActive(false);   // its Awake and Start build the rooms
            var cam = new UnityEngine.GameObject("HouseCam");
            cam.transform.position = new UnityEngine.Vector3(0f, 0f, -10f);
            var chair = new UnityEngine.GameObject("Chair");
            chair.AddComponent<HouseObject>().LocationType = HouseObject.HouseObjectLocationType.Floor;
            var cells = new[] { new UnityEngine.GameObject("RM1_8.2"), new UnityEngine.GameObject("RM1_9.2") };
            try
            {
                HousingManager manager = house.AddComponent<HousingManager>();
                manager.FollowCam = cam.AddComponent<UnityEngine.Camera>();
                for (int i = 0; i < 2; i++)
                {
                    cells[i].transform.position = new UnityEngine.Vector3(i - 0.5f, 0.5f, 0f);
                    manager.GridBlocks.Add(cells[i].name, new HousingManager.LogicalGridBlock(cells[i].name, cells[i], HousingManager.LogicalGridBlock.BlockType.BlockType_Floor, 0f));
                }
                var centre = new UnityEngine.Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f);
                Assert.NotNull(manager.GridSelection(chair, centre, "GridCursor"));
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(house);
                UnityEngine.Object.DestroyImmediate(cam);
                UnityEngine.Object.DestroyImmediate(chair);
                foreach (var cell in cells) UnityEngine.Object.DestroyImmediate(cell);
            }
        }

        // Taking the middle item of a stack of three (HousingManager.PickupItem) moves the one above it down: it takes the
        // slot's name too, so the house saves it where it now stands and puts it back there.
        [Fact]
        public void AnItemMovedDownAStackTakesItsNewSlotsName()
        {
            var house = new UnityEngine.GameObject("House");
            house.SetActive(false);   // its Awake and Start build the rooms
            try
            {
                HousingManager manager = house.AddComponent<HousingManager>();
                for (int i = 1; i <= 3; i++)
                {
                    manager.PlacedItems.Add("RM1_3.2_" + i, new HousingManager.PlacedItem { gridSlot = "RM1_3.2_" + i, itemName = "Chair_" + i });
                }
                typeof(HousingManager).GetMethod("RemovePlacedItem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(manager, new object[] { "RM1_3.2", 2 });
                Assert.Equal("RM1_3.2_1=Chair_1, RM1_3.2_2=Chair_3", string.Join(", ", manager.PlacedItems.Values.Select(p => p.gridSlot + "=" + p.itemName)));
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(house);
            }
        }

        // The house editor's click (HousingManager.PlaceItem) places nothing where the held item cannot go, and keeps it in hand:
        // with no grid cell under the mouse (a click on the item bar), or a three-cell item over the room's first column,
        // whose footprint reaches past the room's edge.
        [Fact]
        public void AnItemHeldWhereItCannotGoStaysInHand()
        {
            var house = new UnityEngine.GameObject("House");
            house.SetActive(false);   // its Awake and Start build the rooms
            var sofa = new UnityEngine.GameObject("Sofa");
            sofa.AddComponent<HouseObject>().LocationType = HouseObject.HouseObjectLocationType.Floor;
            var cell = new UnityEngine.GameObject("RM1_0.0");
            try
            {
                HousingManager manager = house.AddComponent<HousingManager>();
                manager.CurrentRoomID = 1;
                manager.GridBlocks.Add(cell.name, new HousingManager.LogicalGridBlock(cell.name, cell, HousingManager.LogicalGridBlock.BlockType.BlockType_Floor, 0f));
                manager.SelectedItem = sofa;
                manager.PlaceItem();
                manager.SelectedBlock = manager.HilitedBlock = cell;
                manager.SelectedItemSize = new UnityEngine.Vector3(3f, 1f, 1f);
                manager.PlaceItem();
                Assert.Same(sofa, manager.SelectedItem);
                Assert.Empty(manager.PlacedItems);
            }
            finally
            {
                foreach (var go in new[] { house, sofa, cell }) UnityEngine.Object.DestroyImmediate(go);
            }
        }

        // A wall piece turned and placed on a cell above the ground (HousingManager.PlaceItem) is put back from what the house
        // saves of it (StageItem, as the next visit does) at the height and the turn it was placed with.
        [Fact]
        public void APlacedItemIsPutBackAtItsHeightAndTurn()
        {
            var house = new UnityEngine.GameObject("House");
            house.SetActive(false);   // its Awake and Start build the rooms
            var piece = new UnityEngine.GameObject("WallLeft");
            var again = new UnityEngine.GameObject("WallLeftAgain");
            foreach (var go in new[] { piece, again }) go.AddComponent<HouseObject>().LocationType = HouseObject.HouseObjectLocationType.LeftWall;
            piece.GetComponent<HouseObject>().RotationIncrement = 90f;
            var cell = new UnityEngine.GameObject("RM1_0.8");
            cell.transform.position = new UnityEngine.Vector3(0.5f, 9.3f, 8.5f);
            try
            {
                HousingManager manager = house.AddComponent<HousingManager>();
                manager.CurrentRoomID = 1;
                manager.GridBlocks.Add(cell.name, new HousingManager.LogicalGridBlock(cell.name, cell, HousingManager.LogicalGridBlock.BlockType.BlockType_Floor, 0f));
                manager.GridCursors.Add("0.8", cell);
                manager.SelectedItem = piece;
                manager.SelectedBlock = manager.HilitedBlock = cell;
                manager.RotateObject(1f);
                manager.PlaceItem();
                HousingManager.PlacedItem placed = manager.PlacedItems["RM1_0.8_1"];
                manager.StageItem(again, placed.gridSlot, placed.offset, placed.rotAngle);
                Assert.Equal(piece.transform.position, again.transform.position);
                Assert.Equal(90f, again.transform.localRotation.eulerAngles.z, 3);
            }
            finally
            {
                foreach (var go in new[] { house, piece, again, cell }) UnityEngine.Object.DestroyImmediate(go);
            }
        }

        // The house's walls that HideWalls took away (the editor's rooms) come back with ShowWalls, though Find sees no hidden object.
        [Fact]
        public void HiddenHouseWallsAreShownAgain()
        {
            var house = new UnityEngine.GameObject("House");
            house.SetActive(false);   // its Awake and Start build the rooms
            var rooms = new[] { new UnityEngine.GameObject("HS_PRO_House01"), new UnityEngine.GameObject("HS_OUT_House01") };
            var wall = new UnityEngine.GameObject("W05");
            try
            {
                HousingManager manager = house.AddComponent<HousingManager>();
                manager.HideWalls();
                Assert.False(wall.activeSelf);
                manager.ShowWalls();
                Assert.True(wall.activeSelf);
            }
            finally
            {
                foreach (var go in rooms.Concat(new[] { house, wall })) UnityEngine.Object.DestroyImmediate(go);
            }
        }

        // The local player stays the object the game holds across a level's character data, and takes that data: it spawns
        // at the entered level's spawn point (the character data of the login had none).
        [Fact]
        public void TheKeptLocalPlayerSpawnsAtTheEnteredLevelsSpawnPoint()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                SyncedPlayer chosen = server.LoginAndChoose("Zanana");
                Assert.Equal(0f, chosen.Character.SpawnPositionX);
                var spawned = new ManualResetEventSlim();
                CharacterInfoHandler.OnCharacterDataDelegate onData = (id, player, light, level) => { if (player != null) spawned.Set(); };
                GameGlobals.CharacterHandler.OnCharacterData += onData;
                try
                {
                    Travel(() => Levels.FastTravel(1, 42));
                    Levels.RequestLevelState();
                    Assert.True(spawned.Wait(ServerFixture.Wait));
                }
                finally { GameGlobals.CharacterHandler.OnCharacterData -= onData; }
                Assert.Same(chosen, GameGlobals.Connection.ClientState.Player);
                Assert.Equal("2,2", chosen.Character.SpawnPositionX + "," + chosen.Character.SpawnPositionY);
            }
        }
    }
}
