using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    // Chat: the typed line is checked against the public white list through the game's CrispManager,
    // which fetches the list with its CrispDownloader; the chat field turns red on a refused line.
    [Collection("Engine")]
    public class ChatFilterTests
    {
        private static Color Check(CrispManager manager, UICrispTextField field, string text)
        {
            field.Style.normal.textColor = Color.clear;
            manager.AsyncCheckWord(text, CrispDefines.WhiteListTypes.PUBLIC, field);
            for (int frame = 0; frame < 60 && field.Style.normal.textColor == Color.clear; frame++) Player.Step();
            return field.Style.normal.textColor;
        }

        [Fact]
        public void WhiteListedWordsAreAcceptedAndOthersRefused()
        {
            string dir = Path.Combine(Path.GetTempPath(), "crisp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "WordList"), "hello\nmy friend\n");
            Configuration.UpdateProperties(false, new SortedDictionary<string, string>
            {
                { "drararex.unity.url.crisp.host", "file://" + dir + "/" }, { "drararex.unity.url.crisp.app", "" }
            });
            var managers = new GameObject("Crisp");
            managers.AddComponent<CrispDownloader>();
            var manager = managers.AddComponent<CrispManager>();
            Player.Step();  // Start: the testers are made and the list download begins
            var fieldObject = new GameObject("ChatField");
            fieldObject.SetActive(false);  // the chat field without the HUD around it
            var field = fieldObject.AddComponent<UICrispTextField>();
            try
            {
                Assert.Equal(Color.black, Check(manager, field, "hello my friend "));
                Assert.Equal(Color.red, Check(manager, field, "hello world"));
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(managers);
                UnityEngine.Object.DestroyImmediate(fieldObject);
                Directory.Delete(dir, true);
            }
        }
    }
}
