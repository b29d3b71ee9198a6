// The start: the gifts of the inbox. The gift zone counts the inbox's mails (gift mails: a card, a message
// of the card's list, a package) once its wraps' bundle is in, and hands each to the notifications as a
// GiftReceiving popup, a bundle of the server stand-in that the notifications' container downloads; its
// card's backgrounds and the wraps are bundles too (GiftingPostcards, GiftingWraps).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

static partial class Host
{
	const string GiftWraps = "GiftingWraps", GiftCards = "GiftingPostcards";

	// The gift popup (UIGiftReceiving): the card and its labels, found by name, and its confirm button, which opens the gift.
	static Obj[] GiftReceivingParts(string root)
	{
		string p = root + "/", card = p + "GiftCard/";
		return new[]
		{
			O(root, W("UIContainer", 200, 140, 400, 320), C("UIGiftReceiving", "CardBackgroundsPrefabName", GiftCards, "GiftWrapsPrefabName", GiftWraps)),
			O(card.TrimEnd('/'), W("UIContainer", 0, 0, 400, 320, "Display", false)),
			O(card + "CardBackground", W("UILabel", 0, 0, 400, 320)),
			O(card + "WrappingIcon", W("UILabel", 320, 20, 60, 60)),
			O(card + "GiftMessage", W("UILabel", 30, 80, 340, 80)),
			O(card + "RecipientName", W("UILabel", 30, 40, 280, 25)),
			O(card + "DestinationMessage01", W("UILabel", 30, 170, 280, 25)),
			O(card + "DestinationMessage02", W("UILabel", 30, 200, 280, 25)),
			O(card + "DestinationMessage03", W("UILabel", 30, 230, 280, 25)),
			O(card + "ConfirmButton", Button(140, 270, 120, 35, "Open", "OpenGiftReceiving")),
			O(p + "CompanionIntro", W("UIContainer", 0, 0, 400, 100, "Display", false)),
			O(p + "CompanionIntro/DialogText", W("UIText", 10, 10, 380, 80)),
		};
	}

	// The gift zone waits for the wraps (the gift icon of a package) before it asks for the inbox.
	static Obj GiftZoneWraps() { return O(HudPath + "27_GiftZone", C("UIGiftZone", "GiftWrapsPrefabName", GiftWraps)); }

	static void AddGiftBundles()
	{
		Player.AddResource("HUD/GiftReceiving", Tree("GiftReceiving", GiftReceivingParts("GiftReceiving")));
		// what the notifications' container shows when nothing but the permanent events is left (NotificationProxy's NotificationNoMailPopup)
		Player.AddResource("HUD/NotificationNoMailPopup", Tree("NotificationNoMailPopup", O("NotificationNoMailPopup", W("UIContainer", 200, 200, 400, 120)),
			O("NotificationNoMailPopup/Text", W("UILabel", 20, 40, 360, 40, "Content", new GUIContent("No new mail")))));
		// the wraps, by the name of the package they wrap (the zapper, the seed's gift), and the one card (blank art of the card's size);
		// the three gift boxes of the catalog are the wraps that a player picks for a gift bought at a vendor (GiftCardMenu)
		Player.AddResource("HUD/" + GiftWraps, Player.CreatePrefab(GiftWraps, go => go.AddComponent<GiftingWrapSettings>().WrapsSettings = new List<WrapSettings>
		{
			new WrapSettings { WrapObject = Player.CreatePrefab("chickenZapper1", w => { }), WrapTextures = new Texture2D(1, 1), CanBeGiftedByPlayers = false },
			new WrapSettings { WrapObject = Player.CreatePrefab("Gifting_Box_Premium01", w => { }), WrapTextures = new Texture2D(1, 1), CanBeGiftedByPlayers = true },
			new WrapSettings { WrapObject = Player.CreatePrefab("Gifting_Box_Red01", w => { }), WrapTextures = new Texture2D(1, 1), CanBeGiftedByPlayers = true },
			new WrapSettings { WrapObject = Player.CreatePrefab("Gifting_Box_Blue01", w => { }), WrapTextures = new Texture2D(1, 1), CanBeGiftedByPlayers = true },
		}));
		Player.AddResource("HUD/" + GiftCards, Player.CreatePrefab(GiftCards, go => go.AddComponent<GiftingPostcardSettings>().PostcardSettings = new List<GiftCardSettings>
		{
			new GiftCardSettings { BackgroundImage = new Texture2D(400, 320), CanBeGiftedByPlayers = true, ConfirmButtonPosition = new Vector2(140, 270), GiftCardMessageRect = new Rect(30, 80, 340, 80) },
		}));
	}
}
