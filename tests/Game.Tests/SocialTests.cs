/*
 * Each test opens a ServerFixture, logs in, and then adds a handler to one of the client handlers
 * that GameGlobals holds. It sends a request and blocks on a ManualResetEventSlim or SemaphoreSlim
 * until the callback fires or ServerFixture.Wait runs out. Then it checks the values the callback
 * captured and, for some tests, the server's World data directly. Every handler is removed in a
 * finally block because GameGlobals is shared, and the "Engine" collection keeps xUnit from
 * running these tests in parallel with the others that touch it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using A2m.Server;
using Xunit;

namespace Game.Tests
{
    // Chat, gifts, mail and the console's server side, through the client library that GameGlobals wires up.
    [Collection("Engine")]
    public class SocialTests
    {
        // The selection screen asks for the studio's gifts before a character is chosen; accepting one hands its items to the addressee.
        [Fact]
        public void GiftsAreListedBeforeACharacterIsChosenAndAcceptingOneGivesItsItems()
        {
            using (var server = new ServerFixture("friend", "friend1"))
            {
                // Logs in without choosing a character, the state in which the gift list is asked
                // for.
                server.LoginAsTheGameDoes(true);
                Dictionary<int, SystemMail> mails = null;
                var listed = new ManualResetEventSlim();
                // The callback stores the dictionary before calling Set, so once Wait returns true
                // the mails field is filled; key 1 is the id acknowledged below.
                GameGlobals.SupergiveHandler.RequestSystemMails(m => { mails = m; listed.Set(); });
                Assert.True(listed.Wait(ServerFixture.Wait));
                Assert.Equal("Welcome", mails[1].SubjectText);
                bool accepted = false;
                var acked = new ManualResetEventSlim();
                // The callback's second argument reports whether the server accepted the
                // acknowledgement.
                GameGlobals.SupergiveHandler.RequestAcknowledgeMail(1, (id, ok) => { accepted = ok; acked.Set(); });
                Assert.True(acked.Wait(ServerFixture.Wait));
                Assert.True(accepted);
                // Declares two variables: account is filled through the out parameter, and kibo
                // gets the character's JSON from the server's world.
                System.Text.Json.Nodes.JsonObject account, kibo = server.World.FindCharacter("Kibo", out account);
                // The accepted gift's item must now be in Kibo's inventory in the server's own
                // data, not only in what the client was told.
                Assert.Contains(kibo["inventory"].AsArray(), i => (int)i["id"] == 304422821);
            }
        }

        // The server checks free chat against the chat filter's white list: a line with a word off it comes back not validated.
        [Fact]
        public void FreeChatWithAWordOffTheWhiteListComesBackNotValidated()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                server.LoginAndChoose("Zanana");
                bool? valid = null;
                var heard = new ManualResetEventSlim();
                // The delegate is kept in a variable so that the finally block can remove the same
                // instance; a lambda added inline could not be unsubscribed.
                ChatHandler.OnMessageFreeDelegate onFree = (channel, from, text, ok) => { valid = ok; heard.Set(); };
                GameGlobals.ChatHandler.OnMessageFree += onFree;
                try
                {
                    // "zorg" is the word the test expects to be off the white list.
                    GameGlobals.ChatHandler.SendFreeMessage(CannedChatChannel.PUBLIC, "hello zorg", string.Empty);
                    Assert.True(heard.Wait(ServerFixture.Wait));
                    // Assert.False on a bool? also fails on null, so the callback must have
                    // supplied an explicit false.
                    Assert.False(valid);
                }
                finally
                {
                    GameGlobals.ChatHandler.OnMessageFree -= onFree;
                }
            }
        }

        // The admin console's lines that the client does not run itself are answered by the server, an unknown one too.
        [Fact]
        public void TheServerAnswersTheConsolesLinesAndRefusesAnUnknownOne()
        {
            using (var server = new ServerFixture("admin", "admin1"))
            {
                server.LoginAndChoose("Mobo");
                var answers = new List<string>();
                // A counting semaphore rather than a reset event, because two answers are expected
                // and each Wait consumes one release.
                var answered = new SemaphoreSlim(0);
                // The callback may run off the test thread, so the list is locked while adding.
                GameCommandHandler.OnSlashCommandResultDelegate onResult = r => { lock (answers) answers.Add(r); answered.Release(); };
                GameGlobals.CommandHandler.OnSlashCommandResult += onResult;
                try
                {
                    GameGlobals.CommandHandler.SlashCommand("/who");
                    GameGlobals.CommandHandler.SlashCommand("/foo");
                    // Both waits must succeed; if the first times out, && skips the second.
                    Assert.True(answered.Wait(ServerFixture.Wait) && answered.Wait(ServerFixture.Wait));
                    // The order is asserted, so the answers must arrive in the order the commands
                    // were sent.
                    Assert.Equal(new[] { "Mobo ()", "unknown command" }, answers);
                }
                finally
                {
                    GameGlobals.CommandHandler.OnSlashCommandResult -= onResult;
                }
            }
        }

        // The message center keeps each level reached until the client deletes it (the level-up window's message).
        [Fact]
        public void ALevelReachedStaysInTheMessageCenterUntilDeleted()
        {
            using (var server = new ServerFixture("admin", "admin1"))
            {
                server.LoginAndChoose("Mobo");
                var levels = new List<KeyValuePair<long, int>>();
                var polled = new SemaphoreSlim(0);
                // Records only LevelUpNotification messages, as pairs of message id and level;
                // other notifications are ignored.
                MessageCenterHandler.OnNotificationDelegate onNotification = (message, notification) =>
                {
                    var levelUp = notification as A2m.Server.Messages.LevelUpNotification;
                    if (levelUp != null) lock (levels) levels.Add(new KeyValuePair<long, int>(message.Mid, levelUp.lu.Level));
                };
                var answered = new SemaphoreSlim(0);
                // Every slash command answer releases one count, which lets a command act as a
                // barrier after earlier requests.
                GameCommandHandler.OnSlashCommandResultDelegate onResult = r => answered.Release();
                GameGlobals.MessageCenterHandler.OnNotification += onNotification;
                GameGlobals.CommandHandler.OnSlashCommandResult += onResult;
                try
                {
                    // The test expects this XP grant to leave level-up messages for both level 9
                    // and level 10.
                    GameGlobals.CommandHandler.SlashCommand("/xp 8100");
                    // Waiting for the grant's answer ensures the level-ups exist on the server
                    // before the poll asks for them.
                    Assert.True(answered.Wait(ServerFixture.Wait));
                    GameGlobals.MessageCenterHandler.Poll();
                    GameGlobals.CommandHandler.SlashCommand("/who");   // answered after the poll: the poll's messages are in
                    Assert.True(answered.Wait(ServerFixture.Wait));
                    // Read without the lock, because the /who answer above comes after the poll's
                    // notifications.
                    Assert.Contains(levels, l => l.Value == 10);
                    // Find returns the first level-10 entry, whose key is the message id to
                    // delete.
                    long mid = levels.Find(l => l.Value == 10).Key;
                    GameGlobals.MessageCenterHandler.DeleteMessage(mid);
                    // Cleared so that the checks below see only what the second poll delivers.
                    levels.Clear();
                    GameGlobals.MessageCenterHandler.Poll();
                    GameGlobals.CommandHandler.SlashCommand("/who");
                    Assert.True(answered.Wait(ServerFixture.Wait));
                    // Level 10 is gone while level 9 is still delivered, so deleting removed only
                    // that message and undeleted ones come back on every poll.
                    Assert.DoesNotContain(levels, l => l.Value == 10);
                    Assert.Contains(levels, l => l.Value == 9);
                }
                finally
                {
                    GameGlobals.MessageCenterHandler.OnNotification -= onNotification;
                    GameGlobals.CommandHandler.OnSlashCommandResult -= onResult;
                }
            }
        }

        // A level with an operators' notice tells it to each player who enters it.
        [Fact]
        public void EnteringALevelWithANoticeTellsIt()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                System.Text.Json.Nodes.JsonObject account, zanana = server.World.FindCharacter("Zanana", out account);
                // Changed in the server's data before logging in, so the chosen character starts
                // in that level.
                zanana["lastLevel"] = "LV_CRS_highway01";
                server.LoginAndChoose("Zanana");
                string notice = null;
                var told = new ManualResetEventSlim();
                // The notice is the action and the message joined by a space; the expected text
                // shows the action prints as "Maintenance".
                ZoneControlHandler.OnNotificationDelegate onNotice = (action, level, keep, message, countdown) => { notice = action + " " + message; told.Set(); };
                GameGlobals.ZoneControlHandler.OnNotification += onNotice;
                try
                {
                    GameGlobals.ExtLevelEditor.StartPlayLevel();
                    // The notice arrives in response to the level state request, once play of the
                    // level has started.
                    GameGlobals.ExtLevelEditor.RequestLevelState();
                    Assert.True(told.Wait(ServerFixture.Wait));
                    Assert.Equal("Maintenance The Crossroads trail closes for maintenance tonight.", notice);
                }
                finally
                {
                    GameGlobals.ZoneControlHandler.OnNotification -= onNotice;
                }
            }
        }

        // Entering a level: the world's event is told as it loads, and the level's own character data leaves the local player
        // the object the game holds (its group, friends and inventory stay where the game reads them).
        [Fact]
        public void ALoadingLevelTellsTheEventAndKeepsTheLocalPlayer()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                // Kept so that the object the client holds after the level loads can be compared
                // by identity.
                SyncedPlayer chosen = server.LoginAndChoose("Zanana");
                int eventId = 0;
                var told = new ManualResetEventSlim();
                var spawned = new ManualResetEventSlim();
                DescriptionHandler.OnEventInfoDelegate onEvent = (id, ad, menu, icon, secondary, auto, timed) => { eventId = id; told.Set(); };
                // Only character data that carries a player counts as the spawn.
                CharacterInfoHandler.OnCharacterDataDelegate onData = (id, player, light, level) => { if (player != null) spawned.Set(); };
                GameGlobals.DescriptionHandlerInfo.OnEventInfo += onEvent;
                try
                {
                    GameGlobals.ExtLevelEditor.StartPlayLevel();
                    Assert.True(told.Wait(ServerFixture.Wait));
                    Assert.Equal(1, eventId);
                    // Subscribed only once the event is in, right before the request whose answer
                    // it waits for.
                    GameGlobals.CharacterHandler.OnCharacterData += onData;
                    GameGlobals.ExtLevelEditor.RequestLevelState();
                    Assert.True(spawned.Wait(ServerFixture.Wait));
                    // Assert.Same compares references: the level's character data must not replace
                    // the player object chosen at login.
                    Assert.Same(chosen, GameGlobals.Connection.ClientState.Player);
                }
                finally
                {
                    GameGlobals.DescriptionHandlerInfo.OnEventInfo -= onEvent;
                    // Removing a handler that was never added is a no-op, so this is harmless if
                    // the test failed before subscribing.
                    GameGlobals.CharacterHandler.OnCharacterData -= onData;
                }
            }
        }

        // Mail: the seed mail is listed, read, answered and deleted.
        [Fact]
        public void TheSeedMailIsListedReadAnsweredAndDeleted()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                server.LoginAndChoose("Zanana");
                var mail = GameGlobals.EmailHandler;
                List<EmailHeader> inbox = null;
                EmailMessage read = null;
                string sentTo = null;
                int deleted = -1;
                // One semaphore serves all four steps; each request is followed by exactly one
                // Wait, so the steps run strictly in order.
                var step = new SemaphoreSlim(0);
                EmailHandler.OnGetInboxStatsDelegate onInbox = h => { inbox = h; step.Release(); };
                EmailHandler.OnGetMessageDetailDelegate onRead = (id, m) => { read = m; step.Release(); };
                // sentTo stays null when the server reports failure, so the equality check below
                // fails.
                EmailHandler.OnSendMessageDelegate onSent = (to, ok) => { sentTo = ok ? to : null; step.Release(); };
                // A refused delete leaves -1, which can never match a message id.
                EmailHandler.OnDeleteMessageDelegate onDeleted = (id, ok) => { deleted = ok ? id : -1; step.Release(); };
                mail.OnGetInboxStats += onInbox; mail.OnGetMessageDetail += onRead; mail.OnSendMessage += onSent; mail.OnDeleteMessage += onDeleted;
                try
                {
                    mail.GetInboxStats();
                    Assert.True(step.Wait(ServerFixture.Wait));
                    Assert.Equal("Kibo - Hello", inbox[0].From + " - " + inbox[0].Subject);
                    mail.GetMessageDetail(inbox[0].MessageId);
                    Assert.True(step.Wait(ServerFixture.Wait));
                    // Checks the seed mail's body exactly as the server stores it.
                    Assert.Equal("0", read.Body);
                    mail.SendMessage(new EmailMessage(new EmailHeader("Zanana", "Kibo", "Re: Hello"), "See you there!", 0, 0, 0));
                    Assert.True(step.Wait(ServerFixture.Wait));
                    Assert.Equal("Kibo", sentTo);
                    mail.DeleteMessage(inbox[0].MessageId);
                    Assert.True(step.Wait(ServerFixture.Wait));
                    Assert.Equal(inbox[0].MessageId, deleted);
                    // After the delete, no mail addressed to Zanana remains in the server's data.
                    Assert.DoesNotContain(server.World.Data["mail"].AsArray(), m => (string)m["to"] == "Zanana");
                    // World.Lock is held while reading server state that server threads also
                    // change; Single requires that exactly one session has chosen a character.
                    lock (server.World.Lock) Assert.Equal(3, (int)server.World.Sessions.Single(s => s.Character != null).Character["inventory"].AsArray().First(i => (int)i["id"] == 304422821)["count"]);   // the gift's zapper
                    // The reply was stored for Kibo with the body that was sent.
                    Assert.Contains(server.World.Data["mail"].AsArray(), m => (string)m["to"] == "Kibo" && (string)m["body"] == "See you there!");
                }
                finally
                {
                    mail.OnGetInboxStats -= onInbox; mail.OnGetMessageDetail -= onRead; mail.OnSendMessage -= onSent; mail.OnDeleteMessage -= onDeleted;
                }
            }
        }
    }
}
