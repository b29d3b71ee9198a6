/*
 * Each test logs a fixture account in and subscribes to one handler event. It then sends requests
 * through the GameGlobals handlers and waits, with the fixture's timeout, for the server's answer
 * before checking it. Every handler is removed in a finally, so later tests in the Engine
 * collection get no stray callbacks. The vendor test enters the town square first and checks cash
 * both on the event and on the player's character. The admin command tests read the world's JSON
 * character under the world's lock once all answers have arrived.
 */
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Threading;
using A2m.Server;
using Xunit;

namespace Game.Tests
{
    // Chat and shops against the server stand-in, through the handlers that GameGlobals wires up.
    [Collection("Engine")]
    public class ChatAndShopTests
    {
        [Fact]
        public void FreeChatComesBackToTheSender()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                server.LoginAndChoose("Zanana");
                string line = null;
                var heard = new ManualResetEventSlim();
                // Channel, text and the valid flag are folded into one string so a single
                // assertion checks all three.
                ChatHandler.OnMessageFreeDelegate onFree = (channel, from, text, valid) => { line = channel + " " + text + " " + valid; heard.Set(); };
                GameGlobals.ChatHandler.OnMessageFree += onFree;
                try
                {
                    GameGlobals.ChatHandler.SendFreeMessage(CannedChatChannel.PUBLIC, "hello", string.Empty);  // as ChatManager sends it
                    Assert.True(heard.Wait(ServerFixture.Wait));
                    Assert.Equal("Map Zanana: hello True", line);
                }
                finally
                {
                    GameGlobals.ChatHandler.OnMessageFree -= onFree;
                }
            }
        }

        [Fact]
        public void VendorSellsItsItemsBuysBackAndRefusesWhatTheCashDoesNotCover()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                var paid = new ManualResetEventSlim();
                // -1 marks that no cash update has come yet.
                int cash = -1;
                // Only the first argument, the banana cash, is kept; nc is ignored.
                CharacterInfoHandler.OnUpdateCashDelegate onCash = (c, nc) => { cash = c; paid.Set(); };
                GameGlobals.CharacterHandler.OnUpdateCash += onCash;
                try
                {
                    QuestTests.EnterTownSquare(server);
                    var player = GameGlobals.Connection.ClientState.Player;
                    // 500 is the starting cash for the arithmetic below.
                    Assert.Equal(500, player.Character.Cash);
                    GameGlobals.NpcHandler.BuyItems("1", new Dictionary<int, int> { { 888131108, 1 } }, "40");      // not this vendor's: refused
                    GameGlobals.NpcHandler.GiftItem("1", "Kibo", "0", 5001, 0, 0);                                  // not this vendor's either: refused
                    GameGlobals.NpcHandler.BuyItems("1", new Dictionary<int, int> { { 304422821, 11 } }, "40");     // 550 bananas: refused
                    GameGlobals.NpcHandler.BuyItems("1", new Dictionary<int, int> { { 1747259468, 2 } }, "40");     // 5 bananas each
                    // The three refused requests bring no cash update, so the first update is the
                    // valid purchase: 500 - 2 × 5 = 490.
                    Assert.True(paid.Wait(ServerFixture.Wait));
                    Assert.Equal(490, cash);
                    // Reset so the next wait catches only the sale's update.
                    paid.Reset();
                    GameGlobals.NpcHandler.SellItems("40", new Dictionary<int, int> { { 304422821, 1 } });          // half of 50
                    Assert.True(paid.Wait(ServerFixture.Wait));
                    // 490 + 25 = 515, half of the 50 each that made 11 cost 550 above; the
                    // character's own Cash must agree with the event.
                    Assert.Equal(515, cash);
                    Assert.Equal(515, player.Character.Cash);
                }
                finally
                {
                    GameGlobals.CharacterHandler.OnUpdateCash -= onCash;
                }
            }
        }

        // an admin's /givecash that would take more bananas than the character has answers its refusal alone; one it has takes
        // them; one without an amount is a wrong command
        [Fact]
        public void GiveCashRefusalIsTheOnlyAnswer()
        {
            using (var server = new ServerFixture("admin", "admin1"))
            {
                server.LoginAndChoose("Mobo");
                var answers = new List<string>();
                // Three answers are awaited; the IsSet guard keeps any extra answer from
                // signalling a finished countdown, which would throw.
                var answered = new CountdownEvent(3);
                GameCommandHandler.OnSlashCommandResultDelegate onResult = r => { lock (answers) answers.Add(r); if (!answered.IsSet) answered.Signal(); };
                GameGlobals.CommandHandler.OnSlashCommandResult += onResult;
                try
                {
                    GameGlobals.CommandHandler.SlashCommand("/givecash -500");
                    GameGlobals.CommandHandler.SlashCommand("/givecash -20");
                    GameGlobals.CommandHandler.SlashCommand("/givecash");
                    Assert.True(answered.Wait(ServerFixture.Wait));
                }
                finally { GameGlobals.CommandHandler.OnSlashCommandResult -= onResult; }
                // Answers are compared in send order, so a second answer to the refused -500 would
                // push "ok" out of second place and fail.
                lock (answers) Assert.Equal(new[] { "not enough bananas", "ok", "unknown command" }, answers.GetRange(0, 3));
                // 80 after the 20 taken shows the refused 500 took nothing from the start of 100;
                // the world's JSON is read under its lock.
                lock (server.World.Lock) Assert.Equal(80, (int)server.World.FindCharacter("Mobo", out _)["cash"]);
            }
        }

        // an admin's /giveitem of an item sold for premium currency is refused as the shop refuses it while unpaid, also where the
        // count's price passes the int range; a count below 1 is a wrong command; one sold for bananas is given
        [Fact]
        public void GiveItemRefusesPremiumGoodsWhileUnpaid()
        {
            using (var server = new ServerFixture("admin", "admin1"))
            {
                server.LoginAndChoose("Mobo");
                var answers = new List<string>();
                // One answer per command; all four must arrive before the wait returns.
                var answered = new CountdownEvent(4);
                GameCommandHandler.OnSlashCommandResultDelegate onResult = r => { lock (answers) answers.Add(r); answered.Signal(); };
                GameGlobals.CommandHandler.OnSlashCommandResult += onResult;
                try
                {
                    GameGlobals.CommandHandler.SlashCommand("/giveitem 1024029072");   // monkeyBlast01: premium currency only
                    // 10737419 × 200 = 2,147,483,800, which is above int.MaxValue of
                    // 2,147,483,647.
                    GameGlobals.CommandHandler.SlashCommand("/giveitem 1024029072 10737419");   // 200 each: the price passes the int range
                    GameGlobals.CommandHandler.SlashCommand("/giveitem 1747259468 -3");
                    GameGlobals.CommandHandler.SlashCommand("/giveitem 1747259468");   // jokeEdible01: bananas
                    Assert.True(answered.Wait(ServerFixture.Wait));
                }
                finally { GameGlobals.CommandHandler.OnSlashCommandResult -= onResult; }
                // The whole list is compared: exactly four answers, in send order.
                Assert.Equal(new[] { "payment required", "payment required", "unknown command", "ok" }, answers);
                JsonObject account;
                lock (server.World.Lock)
                {
                    // The account out value is not used; the inventory JSON is searched as text
                    // for the two item ids.
                    string inventory = server.World.FindCharacter("Mobo", out account)["inventory"].ToJsonString();
                    Assert.DoesNotContain("1024029072", inventory);
                    Assert.Contains("1747259468", inventory);
                }
            }
        }

        [Fact]
        public void PremiumPurchaseIsRefusedWhileUnpaid()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                server.LoginAndChoose("Zanana");
                var refused = new ManualResetEventSlim();
                int code = 0;
                // Only the e-wallet error event is awaited, and its code is kept for the check.
                CashShopHandler.OnEwalletErrorDelegate onError = e => { code = e; refused.Set(); };
                GameGlobals.CashShopHandler.OnEwalletError += onError;
                try
                {
                    GameGlobals.CashShopHandler.BuyItems(Cashshop.Nc, new Dictionary<int, int> { { 1740489182, 5 } });   // the welcome pack has no premium price
                    Assert.True(refused.Wait(ServerFixture.Wait));
                    Assert.Equal(402, code);
                }
                finally
                {
                    GameGlobals.CashShopHandler.OnEwalletError -= onError;
                }
            }
        }
    }
}
