/*
 * EnterTownSquare logs in, starts playing the chosen character's level and waits for the room
 * join. Trigger sends a player sync state aimed at one object id, and other test classes reuse
 * both helpers. The first test steps a quest through refusal, offer, acceptance, an early reward
 * request, the collectible and the reward, waiting on one event per step. The second reads the
 * lost banana's collectible state from level init and follows its Trigger events through the
 * quest.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using A2m.Server;
using Xunit;

namespace Game.Tests
{
    // Quests and the NPC vendor against the server stand-in, in the town square where Elder Kiko (goId 40) gives
    // the quests and keeps the shop: the interaction key and the lost banana (goId 41) reach the server as the
    // player's Trigger sync events.
    [Collection("Engine")]
    public class QuestTests
    {
        internal static void EnterTownSquare(ServerFixture server)
        {
            // The join handler is added only after LoginAndChoose, so the login's own lobby join
            // does not set the event.
            var joined = new ManualResetEventSlim();
            ConnectionManager.OnJoinRoomDelegate onJoin = () => joined.Set();
            server.LoginAndChoose("Zanana");
            GameGlobals.ConnectionManager.OnJoinRoom += onJoin;
            try
            {
                GameGlobals.ExtLevelEditor.StartPlayLevel();
                Assert.True(joined.Wait(ServerFixture.Wait));
            }
            finally { GameGlobals.ConnectionManager.OnJoinRoom -= onJoin; }
        }

        /// <summary>
        /// Only the object id changes; the rest of the state string is the same for every trigger
        /// sent here.
        /// </summary>
        internal static void Trigger(Synchronizer sync, string goId) { sync.SendState(goId + "&23&1.000&i0&sZanana&i1!"); }

        [Fact]
        public void QuestIsAcceptedFromItsGiverAndRewardedOnlyWhenDone()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            using (var sync = new Synchronizer(GameGlobals.Connection))
            {
                var npc = GameGlobals.NpcHandler;
                var offered = new ManualResetEventSlim();
                var accepted = new ManualResetEventSlim();
                var done = new ManualResetEventSlim();
                var completed = new ManualResetEventSlim();
                var paid = new ManualResetEventSlim();
                List<QuestStatus> offer = null;
                QuestStatus quest = null;
                int cash = -1;
                var completedIds = new List<int>();
                NpcHandler.OnNpcQuestListDelegate onList = (goId, name, quests, conversation) => { offer = quests; offered.Set(); };
                NpcHandler.OnNewQuestDelegate onNew = (q, active) => { quest = q; accepted.Set(); };
                NpcHandler.OnAllObjectivesCompleteDelegate onDone = id => done.Set();
                NpcHandler.OnQuestCompleteDelegate onComplete = id => { completedIds.Add(id); if (id == 1) completed.Set(); };
                // 500 is the starting cash, so only a changed amount counts as paid.
                CharacterInfoHandler.OnUpdateCashDelegate onCash = (c, nc) => { cash = c; if (c != 500) paid.Set(); };
                npc.OnNpcQuestList += onList;
                npc.OnNewQuest += onNew;
                npc.OnAllObjectivesComplete += onDone;
                npc.OnQuestComplete += onComplete;
                GameGlobals.CharacterHandler.OnUpdateCash += onCash;
                try
                {
                    EnterTownSquare(server);
                    npc.AcceptQuest(1, false);   // no giver offered it yet: refused
                    Trigger(sync, "40");
                    Assert.True(offered.Wait(ServerFixture.Wait));
                    // Even after the offer arrives, the early accept must not have produced a new
                    // quest.
                    Assert.False(accepted.IsSet);
                    Assert.Equal(1, offer[0].Id);
                    Assert.Equal(QuestStatus.QuestState.AVAILABLE, offer[0].Status);

                    npc.AcceptQuest(1, false);
                    Assert.True(accepted.Wait(ServerFixture.Wait));
                    // One count is left on Objectives[1] until the lost banana is triggered.
                    Assert.Equal(1, quest.Objectives[1].CountLeft);

                    npc.SendChooseQuestReward(40, 1, -1, -1);   // objectives not done: no reward
                    Trigger(sync, "41");                       // the lost banana
                    Assert.True(done.Wait(ServerFixture.Wait));
                    // The reward request sent before the banana must not have completed quest 1 or
                    // paid anything.
                    Assert.DoesNotContain(1, completedIds);
                    Assert.False(paid.IsSet);

                    npc.SendChooseQuestReward(40, 1, -1, -1);
                    Assert.True(completed.Wait(ServerFixture.Wait));
                    Assert.True(paid.Wait(ServerFixture.Wait));
                    // 500 + 20 from the reward = 520.
                    Assert.Equal(520, cash);
                }
                finally
                {
                    npc.OnNpcQuestList -= onList;
                    npc.OnNewQuest -= onNew;
                    npc.OnAllObjectivesComplete -= onDone;
                    npc.OnQuestComplete -= onComplete;
                    GameGlobals.CharacterHandler.OnUpdateCash -= onCash;
                }
            }
        }

        // The lost banana is each player's own: its level state (QuestCollectibleController's CollectibleState) is NotActive until the
        // quest is taken, the accept makes it Active for the taker (Trigger success and activate), the gather ends it as collected
        // (Trigger activate only), and the level entered again has it NotActive.
        [Fact]
        public void LostBananaIsActiveOnlyWhileItsQuestAsksForIt()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                var events = new BlockingCollection<string>();
                var states = new BlockingCollection<string>();
                // Object 41's first QuestCollectibleController value is queued on every level
                // init, and the test reads it as the collectible state.
                ExtLevelEditor.OnLevelUpdateDelegate onInit = store => states.Add(store["41"]["QuestCollectibleController"][0]);
                GameGlobals.ExtLevelEditor.OnLevelInit += onInit;
                Synchronizer sync = null;
                try
                {
                    sync = CombatTests.EnterLevel(server, events);
                    Assert.True(states.TryTake(out string state, ServerFixture.Wait));
                    Assert.Equal("0", state);
                    Trigger(sync, "40");
                    GameGlobals.NpcHandler.AcceptQuest(1, false);
                    // Skip(3) leaves the last three fields: the first reads i1 after the accept
                    // and i0 after the gather, while the player name and the last field stay the
                    // same.
                    Assert.Equal(new[] { "i1", "sZanana", "i1" }, CombatTests.Next(events, "41", 23).Skip(3));
                    Trigger(sync, "41");
                    Assert.Equal(new[] { "i0", "sZanana", "i1" }, CombatTests.Next(events, "41", 23).Skip(3));
                    // Asking for the level state again brings a second init, which must read "0"
                    // again.
                    GameGlobals.ExtLevelEditor.RequestLevelState();
                    Assert.True(states.TryTake(out state, ServerFixture.Wait));
                    Assert.Equal("0", state);
                }
                finally
                {
                    GameGlobals.ExtLevelEditor.OnLevelInit -= onInit;
                    // sync is null if EnterLevel threw, hence the null-conditional Dispose.
                    sync?.Dispose();
                }
            }
        }
    }
}
