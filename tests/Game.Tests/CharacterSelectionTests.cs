/*
 * Each server test opens a fresh ServerFixture for the account "tester", logs in as the game does,
 * and drives the shared GameGlobals.CharacterHandler, whose events it hooks with local handlers.
 * Those handlers store the pushed result and set a ManualResetEventSlim, and the test thread waits
 * on that event for at most ServerFixture.Wait before asserting. Every handler is removed in a
 * finally block, because the handler outlives the fixture and a later test's pushes would
 * otherwise still reach it. The popup and quality tests need no server: they read the shipped XML
 * and bundle files under the test's base directory, or the engine's reported memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using A2m.Server;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The character selection screen's jobs that run without the host: the name generator and the
    // creation it ends in, deleting, the members-only popup and the quality levels of the options.
    [Collection("Engine")]
    public class CharacterSelectionTests
    {
        // UINameGenerator shows the server's random name by finding each syllable in the shipped
        // syllable lists (first, middle, last); the name built from them is created and listed.
        [Fact]
        public void GeneratedNameIsInTheSyllableListsAndCreatesAListedCharacter()
        {
            // The syllable lists are read from the same shipped file the client uses, so the test
            // checks the server's names against what the name generator can actually display.
            var syllables = new NamegenSyllablesXML();
            syllables.ReadDescriptionXml(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "run", "Resources", "XML", "NamegenSyllabes.xml")));
            using (var server = new ServerFixture("tester", "tester1"))
            {
                server.LoginAsTheGameDoes(true);
                var handler = GameGlobals.CharacterHandler;
                string[] parts = null;
                List<CharacterLightData> list = null;
                var named = new ManualResetEventSlim();
                var listed = new ManualResetEventSlim();
                CharacterInfoHandler.OnRandomCharacterNameReceivedDelegate onName = n => { parts = n; named.Set(); };
                // The account starts with one character, so a list of more than one is the first
                // that can hold the new one; an earlier one-entry list is stored but does not
                // release the wait.
                CharacterInfoHandler.OnCharacterListDelegate onList = (p, l) => { list = l; if (l.Count > 1) listed.Set(); };
                handler.OnRandomCharacterNameReceived += onName;
                handler.OnCharacterList += onList;
                try
                {
                    handler.GetRandomCharacterName(1);
                    Assert.True(named.Wait(ServerFixture.Wait));
                    // Part i of the name is looked up in list i, so the first part must be a first
                    // syllable, the second a middle one and the third a last one.
                    for (int i = 0; i < 3; i++)
                        Assert.Contains(parts[i], syllables.GetSyllables(i, false));

                    var look = new CharacterLightData { Gender = 1 };
                    look.Customization.addValue(CustomDataProperties.ATTRIB_HEAD, 3);
                    // The customization value 3 set on the head attribute is read back from the
                    // list below, so it checks that the look survives creation, not only the name.
                    handler.CreateCharacter(parts[0], parts[1], parts[2], look, TribeType.TRIBE_SAMURAI);
                    handler.RequestCharacterList();
                    Assert.True(listed.Wait(ServerFixture.Wait), "no list with the created character");
                    // Single fails both when the character is missing and when the name appears
                    // twice; the listed name is the three parts joined with no separator.
                    CharacterLightData created = list.Single(c => c.Name == string.Concat(parts));
                    Assert.Equal(TribeType.TRIBE_SAMURAI, created.Allegiance);
                    Assert.Equal(1, created.Gender);
                    Assert.Equal(3, created.Customization.GetValue(CustomDataProperties.ATTRIB_HEAD));
                }
                finally
                {
                    // Removing the handlers here matters even when an assertion throws, since the
                    // captured events and locals would otherwise stay reachable from the global
                    // handler.
                    handler.OnRandomCharacterNameReceived -= onName;
                    handler.OnCharacterList -= onList;
                }
            }
        }

        // A name the server refuses creates nothing: the name generator gets the reservation's
        // suggestions instead, each made of syllables it can show.
        [Fact]
        public void RefusedNameCreatesNothingAndBringsSuggestionsFromTheSyllableLists()
        {
            var syllables = new NamegenSyllablesXML();
            syllables.ReadDescriptionXml(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "run", "Resources", "XML", "NamegenSyllabes.xml")));
            using (var server = new ServerFixture("tester", "tester1"))
            {
                server.LoginAsTheGameDoes(true);
                var handler = GameGlobals.CharacterHandler;
                List<string[]> suggestions = null;
                var refused = new ManualResetEventSlim();
                CharacterInfoHandler.OnNameReservationFailedDelegate onFailed = (reason, names) => { suggestions = names; refused.Set(); };
                handler.OnNameReservationFailed += onFailed;
                try
                {
                    handler.CreateCharacter("Ki", "bo", "", new CharacterLightData(), TribeType.TRIBE_SAMURAI);  // Kibo is friend's
                    Assert.True(refused.Wait(ServerFixture.Wait));
                    Assert.NotEmpty(suggestions);
                    foreach (string[] name in suggestions)
                        for (int i = 0; i < 3; i++)
                            Assert.Contains(name[i], syllables.GetSyllables(i, true));
                    // Reading the world's stored characters directly shows the refusal left the
                    // account with only Zanana, rather than trusting the client's view.
                    Assert.Equal(new[] { "Zanana" }, GameServer.World.Characters(server.World.FindAccount("tester")).Select(c => (string)c["name"]));
                }
                finally
                {
                    handler.OnNameReservationFailed -= onFailed;
                }
            }
        }

        // The delete window's OK (CustomizationGUI.DeleteAvatarConfirmed): the character goes, the
        // next list lacks it.
        [Fact]
        public void DeletedCharacterLeavesTheList()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                server.LoginAsTheGameDoes(true);
                var handler = GameGlobals.CharacterHandler;
                List<CharacterLightData> list = null;
                var deleted = new ManualResetEventSlim();
                var listed = new ManualResetEventSlim();
                CharacterInfoHandler.OnCharacterDeleteDelegate onDelete = () => deleted.Set();
                CharacterInfoHandler.OnCharacterListDelegate onList = (p, l) => { list = l; listed.Set(); };
                handler.OnCharacterDelete += onDelete;
                try
                {
                    handler.DeleteCharacter("Zanana");
                    Assert.True(deleted.Wait(ServerFixture.Wait));
                    // The list handler is attached only after the delete is confirmed, so only a
                    // list that arrives after the deletion can set the event.
                    handler.OnCharacterList += onList;
                    handler.RequestCharacterList();
                    Assert.True(listed.Wait(ServerFixture.Wait));
                    // The account held only Zanana, so after deleting her the list must be empty.
                    Assert.Empty(list);
                }
                finally
                {
                    handler.OnCharacterDelete -= onDelete;
                    handler.OnCharacterList -= onList;
                }
            }
        }

        // ContextualPopup.OpenAvatar opens the default popup of the prefab selectors: the shipped
        // selectors name one, and the asset bundles hold it.
        [Fact]
        public void MembersOnlyPopupIsTheSelectorsDefaultAndABundle()
        {
            var go = new GameObject("PrefabSelectors");
            try
            {
                PrefabSelectorsXML selectors = go.AddComponent<PrefabSelectorsXML>();
                selectors.ReadDescriptionXml(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "run", "Resources", "XML", "PrefabSelectors.xml")));
                string popup = selectors.GetDefaultPrefab();
                Assert.False(string.IsNullOrEmpty(popup));
                // The avatar prefab must be the same name as the default, since the members-only
                // popup opens whichever the default is.
                Assert.Equal(popup, selectors.GetAvatarPrefab());
                // A bundle file is named after the prefab with ".1.unity3d" appended in the www
                // Bundles folder.
                Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, "www", "Bundles", popup + ".1.unity3d")));
            }
            finally
            {
                // DestroyImmediate runs even when an assertion fails, so no selectors object is
                // left in the engine that the collection shares.
                UnityEngine.Object.DestroyImmediate(go);
            }
        }

        // The options window offers every quality level (UIOptionsWindow) only above 4 GB of memory:
        // the machine's memory, as the engine reports it, decides.
        [Fact]
        public void QualityMaximumFollowsThisMachinesMemory()
        {
            int mb = SystemInfo.systemMemorySize;
            // 3072 MB or less gives 0, up to 4096 MB gives 1, anything above gives 2; for example
            // 8192 MB expects 2 and exactly 4096 MB expects 1.
            int expected = mb <= 3072 ? 0 : mb <= 4096 ? 1 : 2;
            Assert.Equal(expected, Configuration.GetQualitySettingsMaximum());
        }
    }
}
