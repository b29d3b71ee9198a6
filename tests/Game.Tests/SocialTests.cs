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
                server.LoginAsTheGameDoes(true);
                Dictionary<int, SystemMail> mails = null;
                var listed = new ManualResetEventSlim();
                GameGlobals.SupergiveHandler.RequestSystemMails(m => { mails = m; listed.Set(); });
                Assert.True(listed.Wait(ServerFixture.Wait));
                Assert.Equal("Welcome", mails[1].SubjectText);
                bool accepted = false;
                var acked = new ManualResetEventSlim();
                GameGlobals.SupergiveHandler.RequestAcknowledgeMail(1, (id, ok) => { accepted = ok; acked.Set(); });
                Assert.True(acked.Wait(ServerFixture.Wait));
                Assert.True(accepted);
                System.Text.Json.Nodes.JsonObject account, kibo = server.World.FindCharacter("Kibo", out account);
                Assert.Contains(kibo["inventory"].AsArray(), i => (int)i["id"] == 1747259468);
            }
        }
    }
}
