using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using A2m.Server;
using Xunit;

namespace Game.Tests
{
    // Pet battles against the AI opponent through the client library (PetBattleHandler) and the server stand-in:
    // the request takes the player to the arena, the loaded arena starts the battle, the sides choose their pets and
    // take turns (the client sends the AI's moves too), and the server ends the battle when a side has no pet left; and a challenge
    // between two players.
    [Collection("Engine")]
    public class PetBattleTests
    {
        const string Player = "Zanana";

        // The game's arena (GameGlobals.PetBattleArena) listens to the handler and needs the arena's scene; while a test
        // plays the battle through the client library alone, the handler's listeners are set aside, then given back.
        internal sealed class WithoutArena : IDisposable
        {
            readonly Dictionary<FieldInfo, object> _saved = new Dictionary<FieldInfo, object>();
            public WithoutArena()
            {
                foreach (FieldInfo f in typeof(PetBattleHandler).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
                {
                    _saved[f] = f.GetValue(GameGlobals.PetBattleHandler);
                    f.SetValue(GameGlobals.PetBattleHandler, null);
                }
            }
            public void Dispose() { foreach (var s in _saved) s.Key.SetValue(GameGlobals.PetBattleHandler, s.Value); }
        }

        // Logs in, asks for a battle against the AI and plays the arena level it is sent to; returns the init's names.
        internal static string EnterArena(ServerFixture server)
        {
            var started = new ManualResetEventSlim();
            var init = new ManualResetEventSlim();
            string arena = null, names = null;
            ExtLevelEditor.OnStartLevelDelegate onStart = (error, level, surrounding) => { arena = level; started.Set(); };
            PetBattleHandler.OnPetBattleInitBattleDelegate onInit = (challenger, challengerName, challengedName) => { names = challenger + " " + challengerName + " " + challengedName; init.Set(); };
            GameGlobals.ExtLevelEditor.OnStartLevel += onStart;
            GameGlobals.PetBattleHandler.OnPetBattleInitBattle += onInit;
            try
            {
                server.LoginAndChoose(Player);
                Assert.True(started.Wait(ServerFixture.Wait));   // the character's own level first
                started.Reset();
                GameGlobals.ExtLevelEditor.StartPlayLevel();
                GameGlobals.PetBattleHandler.SendPetBattleRequestAiOpponent(Difficulty.MEDIUM);
                Assert.True(started.Wait(ServerFixture.Wait));
                Assert.Equal("LV_PetMastersArena", arena);
                GameGlobals.ExtLevelEditor.StartPlayLevel();
                GameGlobals.PetBattleHandler.SendStartBattle(Player);
                Assert.True(init.Wait(ServerFixture.Wait));
                return names;
            }
            finally
            {
                GameGlobals.ExtLevelEditor.OnStartLevel -= onStart;
                GameGlobals.PetBattleHandler.OnPetBattleInitBattle -= onInit;
            }
        }

        // A challenge between two players (a second client of its own plays Kibo): accepted, it takes both to the arena, and the
        // battle begins once both arenas are loaded, the inviter challenging.
        [Fact]
        public void AnAcceptedChallengeStartsABattleBetweenTheTwoPlayers()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            using (new WithoutArena())
            {
                var levels = new BlockingCollection<string>();
                var inits = new BlockingCollection<string>();
                var invited = new ManualResetEventSlim();
                // each client plays the level it is sent to, as the game does
                ExtLevelEditor.OnStartLevelDelegate onStart = (error, level, surrounding) => { GameGlobals.ExtLevelEditor.StartPlayLevel(); levels.Add(Player + " " + level); };
                PetBattleHandler.OnPetBattleInitBattleDelegate onInit = (challenger, challengerName, challengedName) => inits.Add(Player + " " + challenger + " " + challengerName + " " + challengedName);
                PetBattleHandler.OnPetBattleInviteDelegate onInvite = from => invited.Set();
                GameGlobals.ExtLevelEditor.OnStartLevel += onStart;
                GameGlobals.PetBattleHandler.OnPetBattleInitBattle += onInit;
                GameGlobals.PetBattleHandler.OnPetBattleInvite += onInvite;
                var friend = new GameClient(null);
                try
                {
                    server.LoginAndChoose(Player);
                    var friendCharacters = new CharacterInfoHandler(friend, GameGlobals.LocalizationHandler, GameGlobals.ItemHandler);
                    var friendLevels = new ExtLevelEditor(friend);
                    var friendBattles = new PetBattleHandler(friend);
                    friendLevels.OnStartLevel += (error, level, surrounding) => { friendLevels.StartPlayLevel(); levels.Add("Kibo " + level); };
                    friendBattles.OnPetBattleInitBattle += (challenger, challengerName, challengedName) => inits.Add("Kibo " + challenger + " " + challengerName + " " + challengedName);
                    server.LoginOther(friend, "friend", "friend1");
                    friendCharacters.ChooseCharacter("Kibo", TribeType.None);
                    var entered = new List<string>();
                    for (int i = 0; i < 2; i++) { Assert.True(levels.TryTake(out string level, ServerFixture.Wait)); entered.Add(level); }
                    Assert.Equal(new[] { "Kibo LV_CRS_townsquare01", "Zanana LV_CRS_townsquare01" }, entered.OrderBy(l => l));

                    friendBattles.sendPetBattleInvitation(Player);
                    Assert.True(invited.Wait(ServerFixture.Wait));
                    GameGlobals.PetBattleHandler.sendPetBattleInvitationResponse("Kibo", true, 0);
                    entered.Clear();
                    for (int i = 0; i < 2; i++) { Assert.True(levels.TryTake(out string level, ServerFixture.Wait)); entered.Add(level); }
                    Assert.Equal(new[] { "Kibo LV_PetMastersArena", "Zanana LV_PetMastersArena" }, entered.OrderBy(l => l));
                    GameGlobals.PetBattleHandler.SendStartBattle(Player);
                    Assert.False(inits.TryTake(out string early, 300));   // the other arena is not loaded yet
                    friendBattles.SendStartBattle("Kibo");
                    var started = new List<string>();
                    for (int i = 0; i < 2; i++) { Assert.True(inits.TryTake(out string init, ServerFixture.Wait)); started.Add(init); }
                    Assert.Equal(new[] { "Kibo True Kibo Zanana", "Zanana False Kibo Zanana" }, started.OrderBy(l => l));
                }
                finally
                {
                    GameGlobals.ExtLevelEditor.OnStartLevel -= onStart;
                    GameGlobals.PetBattleHandler.OnPetBattleInitBattle -= onInit;
                    GameGlobals.PetBattleHandler.OnPetBattleInvite -= onInvite;
                    friend.Disconnect();
                }
            }
        }

        // The arena's AI weighs a heal by the hurt pet's health in the battle against its full health: a pet of 100 down to 20
        // scores its own heal 1 for healing and 2 more for being one hit from a knockout.
        [Fact]
        public void TheAiWeighsItsHurtPetsHealByItsHealthInTheBattle()
        {
            var pet = new PetBattlePetsXML.PetBattlePet { health = 100 };
            var heal = new PetBattlePetsXML.PetBattlePetAbility { abilityTypeId = PetBattlePetAIConstants.DIRECT_HEAL, abilityTargetId = PetBattlePetAIConstants.SINGLE_FRIENDLY_PET, healthValue = 30 };
            var state = new PetInfoState(null, 20, 3);

            Assert.Equal(3, PetBattlePetAICardWeight.CalculateAbilityWeightForRoundInArena(pet, pet, heal, state, state));
        }

        // A hit of 30 on an enemy of 100 down to 20 finishes it: 1 for the damage and 1 for the knockout.
        [Fact]
        public void TheAiWeighsAFinishingBlowByTheTargetsHealthInTheBattle()
        {
            var pet = new PetBattlePetsXML.PetBattlePet { health = 100 };
            var attack = new PetBattlePetsXML.PetBattlePetAbility { abilityTypeId = PetBattlePetAIConstants.DIRECT_ATTACK, abilityTargetId = PetBattlePetAIConstants.SINGLE_ENEMY_PET, damageValue = 30 };

            Assert.Equal(2, PetBattlePetAICardWeight.CalculateAbilityWeightForRoundInArena(pet, pet, attack, new PetInfoState(null, 100, 0), new PetInfoState(null, 20, 3)));
        }

        [Fact]
        public void BattleAgainstTheAiRunsToItsWinner()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            using (new WithoutArena())
            {
                PetBattleHandler handler = GameGlobals.PetBattleHandler;
                var health = new Dictionary<int, int>();
                var knockedOut = new HashSet<int>();
                var turn = new AutoResetEvent(false);
                var done = new ManualResetEventSlim();
                bool myTurn = false, winner = false;
                int totalTrophy = -1, pets = 0;
                PetBattleHandler.OnPetBattlePetsDelegate onPets = (challengerTurn, m1, m2, m3, e1, e2, e3) => { pets = new[] { m1, m2, m3, e1, e2, e3 }.Count(p => p != -1); myTurn = challengerTurn; turn.Set(); };
                PetBattleHandler.OnPetBattlePetDamagedDelegate onDamaged = (pet, damage, h, stun, outOfSequence) => health[pet] = h;
                PetBattleHandler.OnPetBattlePetKnockedOutDelegate onOut = (pet, outOfSequence) => knockedOut.Add(pet);
                PetBattleHandler.OnPetBattleEndTurnDelegate onEndTurn = mine => { myTurn = mine; turn.Set(); };
                PetBattleHandler.OnPetBattleCompleteDelegate onComplete = (won, wins, losses, surrendered, egg, bananas, xp, bp, trophy, total) => { winner = won; totalTrophy = total; done.Set(); turn.Set(); };
                handler.OnPetBattlePets += onPets;
                handler.OnPetBattlePetDamaged += onDamaged;
                handler.OnPetBattlePetKnockedOut += onOut;
                handler.OnPetBattleEndTurn += onEndTurn;
                handler.OnPetBattleComplete += onComplete;
                try
                {
                    Assert.Equal("True Zanana Zanana", EnterArena(server));   // against the AI both names are the player's
                    handler.SentPetBattleSelectedPets(Player, "5001,5101,5002", "5003,5102,5103");
                    Assert.True(turn.WaitOne(ServerFixture.Wait));
                    Assert.Equal(6, pets);
                    for (int moves = 0; !done.IsSet; moves++)
                    {
                        Assert.True(moves < 200, "the battle does not end");
                        // the side whose turn it is attacks the other side's first pet standing with its first standing pet's first ability
                        int[] side = myTurn ? new[] { 0, 1, 2 } : new[] { 3, 4, 5 }, other = myTurn ? new[] { 3, 4, 5 } : new[] { 0, 1, 2 };
                        handler.SendPetBattleAttack(Player, 1, side.First(p => !knockedOut.Contains(p)), other.First(p => !knockedOut.Contains(p)));
                        Assert.True(turn.WaitOne(ServerFixture.Wait));
                    }
                    // the winner is the side with a pet standing; the player's trophies change with it
                    Assert.Equal(3, knockedOut.Count(p => p >= 3 == winner));
                    Assert.True(knockedOut.Count(p => p >= 3 != winner) < 3);
                    Assert.All(knockedOut, p => Assert.Equal(0, health[p]));
                    Assert.Equal(winner ? 3 : 0, totalTrophy);
                }
                finally
                {
                    handler.OnPetBattlePets -= onPets;
                    handler.OnPetBattlePetDamaged -= onDamaged;
                    handler.OnPetBattlePetKnockedOut -= onOut;
                    handler.OnPetBattleEndTurn -= onEndTurn;
                    handler.OnPetBattleComplete -= onComplete;
                }
            }
        }
    }
}
