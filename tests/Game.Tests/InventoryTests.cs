using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using A2m.Server;
using Xunit;

namespace Game.Tests
{
    // Inventory, quick slots, crafting, the items' inspection and player-to-player trade against the server stand-in, through the handlers that
    // GameGlobals wires up (a second client of its own plays the other trader).
    [Collection("Engine")]
    public class InventoryTests
    {
        const int Zapper = 304422821, Joke = 1747259468;

        // The game reads the item catalogue (its item kinds: what a slot wears) before it plays; the shipped one here.
        public InventoryTests()
        {
            string xml = Path.Combine(AppContext.BaseDirectory, "run", "Resources", "XML");
            GameGlobals.ConnectionManager.Logout();   // creates the client and its handlers, as the game's first read does
            GameGlobals.ItemHandler.ReadLocalizationXml(File.ReadAllText(Path.Combine(xml, "ItemCatalogDict_en-US.xml")));
            GameGlobals.ItemHandler.ReadDescriptionXml(File.ReadAllText(Path.Combine(xml, "ItemCatalog.xml")));
        }

        // The items of the inventory updates that come while it is subscribed.
        static InventoryHandler.OnInventoryUpdateDelegate Updates(BlockingCollection<Item> updates)
        {
            InventoryHandler.OnInventoryUpdateDelegate onUpdate = (added, removed, equip) => { foreach (Item i in added.Concat(removed)) updates.Add(i); };
            GameGlobals.InventoryHandlerInfo.OnInventoryUpdate += onUpdate;
            return onUpdate;
        }

        static Item Next(BlockingCollection<Item> updates, int itemId)
        {
            Item item;
            while (updates.TryTake(out item, ServerFixture.Wait))
                if (item.ItemId == itemId) return item;
            return null;
        }

        // The worn copy is out of the inventory the client holds (it puts it back as it unequips); a quick slot's consumable is used one at a time.
        [Fact]
        public void TheClientHoldsTheCopiesNotWornAndAQuickSlotUsesOneAtATime()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                var updates = new BlockingCollection<Item>();
                var onUpdate = Updates(updates);
                try
                {
                    SyncedPlayer player = server.LoginAndChoose("Zanana");
                    Assert.Equal(1, player.Character.Inventory.Items[Zapper].Count);   // two owned, one worn
                    Assert.Equal("chickenZapper1", player.Character.Equipment.getSlot(ItemSubCategory.Hands).PrefabName);

                    GameGlobals.HotbarHandler.SetHotbarItem(2, Joke);
                    GameGlobals.HotbarHandler.UseHotbarItem(2, GameGlobals.Connection.myUserId, 0f, 0f, 0f);
                    Assert.Equal(2, Next(updates, Joke).Count);
                }
                finally
                {
                    GameGlobals.InventoryHandlerInfo.OnInventoryUpdate -= onUpdate;
                }
            }
        }

        // The open inventory docks the quick slots under its paper doll, where a drop on a slot makes the slot's click data the item's
        // name; as the HUD closes the inventory (OnQuitMenu), the slots go back to the bar's place and a click passes the slot's
        // index again, which the slot's click (RegisterMouseClick) parses.
        [Fact]
        public void TheClosedInventoryGivesTheQuickSlotsTheirIndexBack()
        {
            var hud = new UnityEngine.GameObject("HUD");
            HUDWindow window = null;
            try
            {
                hud.SetActive(false);
                ConfirmationWindowTests.Widget<UIContainer>(hud);
                window = hud.AddComponent<HUDWindow>();
                window.CombatQuickSlot = new UnityEngine.GameObject("21_CombatQuickSlots");
                window.CombatQuickSlot.transform.parent = hud.transform;
                ConfirmationWindowTests.Widget<UIContainer>(window.CombatQuickSlot);
                var slot = new UnityEngine.GameObject("AbilityHotKeyBtn");
                slot.SetActive(false);   // the slot's scripts are not started: the bar's layout is what is looked at
                slot.transform.parent = window.CombatQuickSlot.transform;
                UIButton button = ConfirmationWindowTests.Widget<UIButton>(slot);
                slot.AddComponent<UIItemInspector>();
                slot.AddComponent<UIHotkey>().HotkeyIndex = 0;
                var inventory = new UnityEngine.GameObject("Inventory");
                inventory.SetActive(false);
                inventory.transform.parent = hud.transform;
                ConfirmationWindowTests.Widget<UIContainer>(inventory);
                inventory.AddComponent<UIInventory>();
                hud.SetActive(true);

                Assert.True(window.OpenMenu(window.Inventory));
                button.MessageOnClick = "OnDroppedOnNoObject";   // docked
                button.MessageDataOnClick = "jokeEdible01";   // dropped on
                window.QuitMenu(window.Inventory);
                Assert.Equal("RegisterMouseClick", button.MessageOnClick);
                Assert.Equal("0", button.MessageDataOnClick);
                Assert.Equal(new UnityEngine.Vector2(276f, 496f), window.CombatQuickSlot.GetComponent<UIContainer>().GetPosition());
            }
            finally
            {
                if (window != null) ConfirmationWindowTests.Unsubscribe(window.ToasterEventsProxy);
                UnityEngine.Object.DestroyImmediate(hud);
                UnityEngine.StandIn.Player.Step();
            }
        }

        // An inventory quick slot (UIInventoryHotkey) hears the hotbar handler from its Awake on: an update that comes before
        // its Start (an empty slot here) shows the default icon.
        [Fact]
        public void AHotbarUpdateBeforeTheInventorySlotStartsShowsTheDefaultIcon()
        {
            var slot = new UnityEngine.GameObject("InventoryHotkey");
            slot.SetActive(false);
            try
            {
                UIItemInspector inspector = slot.AddComponent<UIItemInspector>();
                UIInventoryHotkey hotkey = slot.AddComponent<UIInventoryHotkey>();
                hotkey.DefaultInspectorIcon = new UnityEngine.Texture2D(1, 1);
                slot.SetActive(true);   // awake (subscribed), not started

                GameGlobals.HotbarHandler.OnHotbarUpdate(new HotbarController());
                Assert.Same(hotkey.DefaultInspectorIcon, inspector.ItemIcon);
            }
            finally
            {
                slot.SendMessage("OnApplicationQuit");   // its unsubscription
                UnityEngine.Object.DestroyImmediate(slot);
            }
        }

        // A pet egg whose delay ran out (the seed's) hatches as it is used: the egg is used up and its pet is the character's.
        [Fact]
        public void AReadyPetEggHatchesIntoItsPet()
        {
            const int Egg = 5011, Sparkbug = 5001;
            using (var server = new ServerFixture("newbie", "newbie1"))
            {
                var updates = new BlockingCollection<Item>();
                var onUpdate = Updates(updates);
                try
                {
                    SyncedPlayer player = server.LoginAndChoose("Bobo");
                    Assert.True(player.Character.Inventory.Items[Egg].DelayUseExpiry < DateTime.UtcNow);
                    GameGlobals.InventoryHandlerInfo.UseItem(GameGlobals.ItemHandler.GetItemFromId(Egg));
                    Assert.Equal(2, Next(updates, Sparkbug).Count);   // Bobo had one already
                    Assert.Equal(0, Next(updates, Egg).Count);
                }
                finally
                {
                    GameGlobals.InventoryHandlerInfo.OnInventoryUpdate -= onUpdate;
                }
            }
        }

        // The welcome pack is taken as it is used and gives its contents.
        [Fact]
        public void AUsedWelcomePackGivesItsContents()
        {
            using (var server = new ServerFixture("newbie", "newbie1"))
            {
                var updates = new BlockingCollection<Item>();
                var onUpdate = Updates(updates);
                try
                {
                    server.LoginAndChoose("Bobo");
                    GameGlobals.InventoryHandlerInfo.UseItem(GameGlobals.ItemHandler.GetItemFromId(1740489182));
                    Assert.Equal(3, Next(updates, Joke).Count);
                    Assert.Equal(1, Next(updates, Zapper).Count);
                    Assert.Equal(0, Next(updates, 1740489182).Count);   // the removed come after the added
                }
                finally
                {
                    GameGlobals.InventoryHandlerInfo.OnInventoryUpdate -= onUpdate;
                }
            }
        }

        // The server tells how many were crafted: one from two jokeEdible01, none once they are lacking.
        [Fact]
        public void ARecipeCraftsFromItsIngredientsAndNothingWhenTheyLack()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                var updates = new BlockingCollection<Item>();
                var onUpdate = Updates(updates);
                var crafted = new BlockingCollection<int>();
                CharacterInfoHandler.OnCraftDoneDelegate onCraft = (recipe, result) => crafted.Add(result);
                GameGlobals.CharacterHandler.OnCraftDone += onCraft;
                try
                {
                    server.LoginAndChoose("Zanana");
                    GameGlobals.CharacterHandler.CraftRecipe(1, 1);
                    int result;
                    Assert.True(crafted.TryTake(out result, ServerFixture.Wait));
                    Assert.Equal(1, result);
                    Assert.Equal(2, Next(updates, Zapper).Count);   // one more beside the worn one
                    GameGlobals.CharacterHandler.CraftRecipe(1, 1);   // one jokeEdible01 left
                    Assert.True(crafted.TryTake(out result, ServerFixture.Wait));
                    Assert.Equal(0, result);
                }
                finally
                {
                    GameGlobals.CharacterHandler.OnCraftDone -= onCraft;
                    GameGlobals.InventoryHandlerInfo.OnInventoryUpdate -= onUpdate;
                }
            }
        }

        // An item inspected as the inventory's inspector does (TextProcessor.PreProcessText), the item's template given its text; a
        // tribe-less item leaves the inspector's frame as it is.
        static InspectorDefines.InspectedObjectInfos Inspect(ItemDescription item, string name, string templateKey, string template)
        {
            var texts = new UnityEngine.GameObject("TextProcessor");
            var hud = new UnityEngine.GameObject("HUD");
            var slot = new UnityEngine.GameObject("Slot");
            texts.SetActive(false);
            hud.SetActive(false);
            HUDWindow previous = GameFlow.HUDWindow, window = hud.AddComponent<HUDWindow>();
            try
            {
                TextProcessor processor = texts.AddComponent<TextProcessor>();
                if (templateKey != null)
                    ((Dictionary<string, string>)typeof(TextProcessor).GetField("_templates", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(processor)).Add(templateKey, template);
                GameFlow.HUDWindow = window;
                window.Inspector = hud.AddComponent<UIScreenObjectInfos>();
                item.Tribe = TribeType.Non_Tribe;
                slot.AddComponent<UIItemInspector>().GameItem = item;
                var infos = new InspectorDefines.InspectedObjectInfos { InspectedName = name, Description = item.DescriptionText, ItemDescription = item,
                    Type = InspectorDefines.InspectedObjectType.InventoryItem, InspectedObject = slot };
                processor.PreProcessText(ref infos);
                return infos;
            }
            finally
            {
                ConfirmationWindowTests.Unsubscribe(window.ToasterEventsProxy);
                GameFlow.HUDWindow = previous;
                UnityEngine.Object.DestroyImmediate(slot);
                UnityEngine.Object.DestroyImmediate(hud);
                UnityEngine.Object.DestroyImmediate(texts);
            }
        }

        // A ranged ability's type is the list's second (Melee, Range, Special).
        [Fact]
        public void ARangedAbilityIsInspectedAsRange()
        {
            var bow = new ItemDescription { InventoryCategoryID = ItemFilterCategory.Ability, ItemActionType = ItemActionType.Ranged };
            Assert.Equal("INSP_Range", Inspect(bow, "Bow", "<TEMPLATE_ITEM_ABILITY>", "<TOKEN_ITEM_ABILITY_TYPE>").Description);
        }

        // A recipe whose item (the Chicken Zapper) has no description shows the item's name.
        [Fact]
        public void ARecipeOfAnItemWithoutDescriptionShowsTheItemsName()
        {
            var recipe = new ItemDescription { CategoryId = ItemCategory.ItemCategory_Recipe, RecipeParentItemID = Zapper };
            Assert.StartsWith("Crafts Chicken Zapper<br>", Inspect(recipe, "Recipe", "<TEMPLATE_ITEM_RECIPE>",
                "<TOKEN_RECIPE_CRAFT_DESCRIPTION>Crafts <TOKEN_ITEM_CRAFT_NAME></TOKEN_RECIPE_CRAFT_DESCRIPTION>").Description);
        }

        // A name's special ability block leaves the name; the description is the text after the name.
        [Fact]
        public void ANameWithASpecialAbilityKeepsItOutOfTheDescription()
        {
            InspectorDefines.InspectedObjectInfos infos = Inspect(new ItemDescription { DescriptionText = "Shocks" }, "Zapper<SPECIAL_ABILITY>Zap</SPECIAL_ABILITY>", null, null);
            Assert.Equal("Zapper/Shocks", infos.InspectedName + "/" + infos.Description);
        }

        // Both traders hear the trade open with the other's character, each puts something in, both deal: the items and bananas change hands.
        [Fact]
        public void AnAcceptedTradeOpensOnBothSidesAndTheDealMovesTheOffers()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                var updates = new BlockingCollection<Item>();
                var onUpdate = Updates(updates);
                var opened = new BlockingCollection<string>();
                var completed = new ManualResetEventSlim();
                TradeHandler.OnTradeAcceptInvitationDelegate onOpen = (trader, character) => opened.Add("tester:" + character.Name);
                TradeHandler.OnTradeCompleteDelegate onComplete = () => completed.Set();
                GameGlobals.TradeHandler.OnTradeAcceptInvitation += onOpen;
                GameGlobals.TradeHandler.OnTradeComplete += onComplete;
                var offered = new CountdownEvent(2);   // each side has heard the other's offer before it deals (two connections: a deal sent earlier would be reset by the later offer)
                TradeHandler.OnTradePropositionDelegate onOffer = (items, bananas) => offered.Signal();
                GameGlobals.TradeHandler.OnTradeProposition += onOffer;
                var friend = new GameClient(null);
                try
                {
                    server.LoginAndChoose("Zanana");
                    var friendCharacters = new CharacterInfoHandler(friend, GameGlobals.LocalizationHandler, GameGlobals.ItemHandler);
                    var friendTrade = new TradeHandler(friend, GameGlobals.ItemHandler);
                    var invited = new ManualResetEventSlim();
                    var chosen = new ManualResetEventSlim();
                    friendTrade.OnTradeInvitation += trader => invited.Set();
                    friendTrade.OnTradeProposition += onOffer;
                    friendTrade.OnTradeAcceptInvitation += (trader, character) => opened.Add("friend:" + character.Name);
                    friendCharacters.OnCharacterData += (id, player, light, level) => { if (player != null) chosen.Set(); };
                    server.LoginOther(friend, "friend", "friend1");
                    friendCharacters.ChooseCharacter("Kibo", TribeType.None);
                    Assert.True(chosen.Wait(ServerFixture.Wait));

                    GameGlobals.TradeHandler.InviteToTrade("Kibo");
                    Assert.True(invited.Wait(ServerFixture.Wait));
                    friendTrade.AcceptTrade("Zanana");
                    string first, second;
                    Assert.True(opened.TryTake(out first, ServerFixture.Wait));
                    Assert.True(opened.TryTake(out second, ServerFixture.Wait));
                    Assert.Equal(new[] { "friend:Zanana", "tester:Kibo" }, new[] { first, second }.OrderBy(s => s));

                    GameGlobals.TradeHandler.ProposeItems(new Dictionary<int, int> { { Joke, 1 } }, 0);
                    friendTrade.ProposeItems(new Dictionary<int, int>(), 10);
                    Assert.True(offered.Wait(ServerFixture.Wait));
                    GameGlobals.TradeHandler.DealTrade();
                    friendTrade.DealTrade();
                    Assert.True(completed.Wait(ServerFixture.Wait));
                    Assert.Equal(2, Next(updates, Joke).Count);
                    lock (server.World.Lock)
                    {
                        var kibo = server.World.Sessions.Single(s => s.Character != null && (string)s.Character["name"] == "Kibo").Character;
                        Assert.Equal(1, (int)kibo["inventory"].AsArray().Single(i => (int)i["id"] == Joke)["count"]);
                        Assert.Equal(90, (int)kibo["cash"]);
                    }
                }
                finally
                {
                    GameGlobals.TradeHandler.OnTradeAcceptInvitation -= onOpen;
                    GameGlobals.TradeHandler.OnTradeComplete -= onComplete;
                    GameGlobals.TradeHandler.OnTradeProposition -= onOffer;
                    GameGlobals.InventoryHandlerInfo.OnInventoryUpdate -= onUpdate;
                    friend.Disconnect();
                }
            }
        }
    }
}
