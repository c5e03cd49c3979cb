using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// Chests, the chests shop, the token store and the cauldron against the server stand-in: won and bought chests
// opened through the chest screens, offers bought with tokens, token packs offered for sale, parts melted into a
// target's levels.
public class ChestServerTests : GameTest
{
	[Fact]
	public void WonChestOpensByItsButtonOnceShownReadyAndOneOpenedEarlyWithTooFewTokensStaysAfterARestart()
	{
		string data = Path.Combine(dataPath, "server.json");
		GameServer.Server server = GameServer.Server.Start(0, data);
		try
		{
			Assert.True(ServerTests.StartGame(server));
			ChestScreens();
			Slots slots = PlayerProfile.gameData.slots;
			Chest won = WinRace();
			Assert.Equal(new[] { won.id, "" }, new[] { slots.chests[0].id, slots.chests[1].type });
			Assert.False(slots.IsReadyChestOnSlot(0));

			// As soon as the game shows it ready, its button opens it with a new part of the player's kart, a paint
			// and tickets.
			Assert.True(SpinWait.SpinUntil(() => slots.IsReadyChestOnSlot(0), 3000));
			ChestGridElement slot = new GameObject("Slot").AddComponent<ChestGridElement>();
			slot.m_chest = slots.chests[0];
			ScreenMyChests.instance.OnPressSlotChest(slot, 0);
			Assert.True(ServerTests.StepUntil(() => PlayerProfile.gameData.garage.parts.Count == 7));
			KartPartStats part = PlayerProfile.gameData.garage.parts[6];
			Assert.Equal(new object[] { "CarAdventure", 1, 5 }, new object[] { part.car, part.level, PlayerProfile.gameData.pocket.tickets });
			Assert.Equal("#C81E1E", PlayerProfile.gameData.garage.colors[1].color1_Color);
			Assert.True(slots.IsSlotEmpty(0));
			Assert.True(ScreenOpenChest.instance.IsVisible());
			Assert.Null(EngineLoop.lastException);

			// The next chest, opened early for more tokens than the player has, is refused.
			Chest second = WinRace();
			string error = null;
			ManagerNetwork.instance.OpenPlayerChest(second.id, true, r => error = "opened", e => error = e);
			Assert.True(ServerTests.StepUntil(() => error != null));
			Assert.Equal("E09", error);

			// After a restart the server still holds the part of the opened chest and the refused chest.
			server.Stop();
			server = GameServer.Server.Start(0, data);
			EngineLoop.Reset();
			Assert.True(ServerTests.StartGame(server));
			slots = PlayerProfile.gameData.slots;
			Assert.NotNull(PlayerProfile.gameData.garage.GetPartById(part.id));
			Assert.Equal(new[] { second.id, "" }, new[] { slots.chests[0].id, slots.chests[1].type });
			Assert.Equal(new[] { 1, 5, 20 }, new[] { slots.openedChests, PlayerProfile.gameData.pocket.tickets, PlayerProfile.gameData.pocket.tokens });
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void OfferOfACarsThemeOpensIntoThatCarPaintedByItsPaintAndOnceItIsSelectedAFullSetAsksToEquipAndIsSaved()
	{
		GameServer.Server server = ServerWith(content => content["chestOffers"] = JArray.FromObject(new[] { new { id = "archer", type = "T1", theme = "CarArcher", tokens = 5, carParts = 7, rareMin = 2, epicMin = 1, undeadMin = 1 } }));
		try
		{
			Assert.True(ServerTests.StartGame(server));
			ChestScreens();
			ScreenCarReward reward = ScreenCarReward.instance;
			Garage garage = PlayerProfile.gameData.garage;
			OpenOffer("archer");
			Assert.True(ServerTests.StepUntil(() => !ScreenOpenChest.instance.gameObject.activeSelf));
			Assert.True(reward.IsVisible());
			List<KartPartStats> parts = garage.parts.Skip(6).ToList();
			Assert.All(parts, p => Assert.Equal("CarArcher", p.car));
			Assert.Equal(new[] { 1, 1, 2 }, new[] { "Undead", "Epic", "Rare" }.Select(r => parts.Count(p => p.rarity == r)));
			KartStatsPlayer car = garage.GetCarById("CarArcher");
			Assert.Equal(new[] { parts[0].id, garage.colors.Last().id }, new[] { car.cockpit, car.color });
			Color paint;
			ColorUtility.TryParseHtmlString(garage.colors.Last().color1_Color, out paint);
			Assert.Contains(paint, reward.m_carContainer.GetComponentsInChildren<MeshRenderer>().Select(r => r.sharedMaterial.GetColor("_Color")));

			// The car, selected and saved as the garage saves it, is asked to equip the next full set.
			bool saved = false;
			ManagerNetwork.instance.SavePlayerGarage(garage.selCarId, garage.GetGarageString(), r => saved = true, e => { });
			Assert.True(ServerTests.StepUntil(() => saved));
			OpenOffer("archer");
			Assert.Equal(2, garage.cars.Count);
			Assert.True(ServerTests.StepUntil(() => reward.m_uiWindow.IsInteractable));
			reward.OnPressContinue();
			Assert.Equal("CarReward_AskToEquip", DialogGeneric.instance.m_description.text);
			// accepted, the set is saved: the garage a sign-in reads (gpd) holds it on the selected car
			string before = garage.GetGarageString();
			DialogGeneric.instance.OnClickConfirm();
			string equipped = garage.GetGarageString();
			Assert.NotEqual(before, equipped);
			Assert.True(ServerTests.StepUntil(() =>
			{
				StoryServerTests.Reload();
				return PlayerProfile.gameData.garage.GetGarageString() == equipped;
			}));
			Assert.Null(EngineLoop.lastException);
		}
		finally
		{
			server.Stop();
		}
	}

	// An offer of no parts and no paint: its chest holds only tickets, shown on the chest screen.
	[Fact]
	public void OfferOfNoPartsOpensOnTheChestScreenIntoItsTickets()
	{
		GameServer.Server server = ServerWith(content =>
		{
			content["chestOffers"] = JArray.FromObject(new[] { new { id = "tickets", type = "T1", theme = "*", tokens = 5, carParts = 0 } });
			content["chestPaints"] = new JArray();
		});
		try
		{
			Assert.True(ServerTests.StartGame(server));
			ChestScreens();
			ScreenOpenChest open = BuyAndShowOffer("tickets");
			Assert.True(open.IsVisible());
			open.OnPressContinue();
			Assert.True(ServerTests.StepUntil(() => open.m_state == OpenChestState.TapToContinue));
			Assert.Equal("Race Tickets\n5", open.m_gridItems.GetComponentInChildren<ItemChestGridElement>().m_ticketsElement.m_nameLabel.text);
			Assert.Equal(5, PlayerProfile.gameData.pocket.tickets);
			Assert.Null(EngineLoop.lastException);
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void OfferBoughtWithTokensOpensIntoSparePartsThatLevelTheCauldronsTarget()
	{
		GameServer.Server server = GameServer.Server.Start(0, null);
		try
		{
			Assert.True(ServerTests.StartGame(server));
			ChestScreens();
			ChestOffer offer = Assert.Single(PlayerProfile.gameData.chestsShop.offers);
			MsgReturnBuyChestOffer bought = null;
			string error = null;
			ManagerNetwork.instance.BuyChestOffer(offer.id, r => bought = r, e => error = e);
			Assert.True(ServerTests.StepUntil(() => bought != null || error != null));
			Chest chest = Assert.Single(bought.InstantChests);
			ManagerNetwork.instance.BuyChestOffer(offer.id, r => error = "bought", e => error = e);
			Assert.True(ServerTests.StepUntil(() => error != null));
			Assert.Equal("E09", error);

			// The bought chest, as the next sign-in lists it, opens at once with the offer's two parts.
			ManagerNetwork.instance.GetPlayerData();
			Assert.True(ServerTests.StepUntil(() => ManagerNetwork.m_isPlayerDataLoaded));
			Assert.Equal(20 - offer.tokens, PlayerProfile.gameData.pocket.tokens);
			Assert.Equal(chest.id, Assert.Single(PlayerProfile.gameData.slots.instantChests).id);
			ScreenMyChests.OpenInstantChest(PlayerProfile.gameData.slots.instantChests[0]);
			Garage garage = PlayerProfile.gameData.garage;
			Assert.True(ServerTests.StepUntil(() => garage.parts.Count == 8));

			// Two level-1 normal parts (10 magic each) melted into a level-1 normal target buy its level 2 (20).
			KartPartStats target = garage.parts[0];
			bool set = false;
			garage.AddToCauldronTarget(target);
			ManagerNetwork.instance.UseCauldron(ManagerNetwork.CauldronOpMode.SetTarget, new List<KartPartStats> { target }, new List<KartColor>(), r => set = true, e => { });
			Assert.True(ServerTests.StepUntil(() => set));
			ScreenCauldron cauldron = CauldronScreen();
			cauldron.AddToCauldron(garage.parts[6], null);
			EngineLoop.Step(0.02f);
			Assert.False(cauldron.m_improveButton.isEnabled);
			cauldron.AddToCauldron(garage.parts[7], null);
			EngineLoop.Step(0.02f);
			Assert.True(cauldron.m_improveButton.isEnabled);
			cauldron.OnPressButtonForge();
			Assert.True(ServerTests.StepUntil(() => garage.parts.Count == 6));
			Assert.Equal(new[] { 2, 0 }, new[] { garage.GetPartById(target.id).level, garage.cauldron.magicLeft });
			Assert.Null(EngineLoop.lastException);
		}
		finally
		{
			server.Stop();
		}
	}

	// A paint as the target: the forge's answer holds the paint and no part.
	[Fact]
	public void PaintAsTheCauldronsTargetIsForgedWithSpareParts()
	{
		GameServer.Server server = ServerWith(content => content["chestPaints"] = new JArray(content["chestPaints"][1])); // the normal paint
		try
		{
			Assert.True(ServerTests.StartGame(server));
			ChestScreens();
			BuyAndShowOffer("offer1");
			Garage garage = PlayerProfile.gameData.garage;
			Assert.True(ServerTests.StepUntil(() => garage.parts.Count == 8));
			KartColor paint = garage.colors.Last();
			ScreenCauldron cauldron = CauldronScreen();
			Assert.True(cauldron.SetTargetItem(null, paint));
			Assert.True(ServerTests.StepUntil(() => !ScreenLoadingModal.instance.IsVisible()));
			cauldron.AddToCauldron(garage.parts[6], null);
			cauldron.AddToCauldron(garage.parts[7], null);
			EngineLoop.Step(0.02f);
			Assert.True(cauldron.m_improveButton.isEnabled);
			cauldron.OnPressButtonForge();
			Assert.True(ServerTests.StepUntil(() => garage.parts.Count == 6));
			Assert.Equal(new object[] { paint.id, 0 }, new object[] { garage.GetColorById(paint.id)?.id, garage.cauldron.magicLeft });
			Assert.True(ScreenOpenChest.instance.IsVisible());
			Assert.Null(EngineLoop.lastException);
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void StoreOffersTheTokenPacksUnderTheProductIdsAndAPurchaseEndsUnpaid()
	{
		GameServer.Server server = GameServer.Server.Start(0, null);
		try
		{
			Assert.True(ServerTests.StartGame(server));
			ChestScreens();
			ManagerIAP.instance = null;
			new GameObject("ManagerIAP").AddComponent<ManagerIAP>();
			PackOfTokens[] packs = PlayerProfile.gameData.products.packsOfTokens;
			Assert.Equal(Enum.GetNames(typeof(g_Globals.ProductName)), packs.Select(p => p.id));
			Assert.All(packs, p => Assert.NotNull(ManagerIAP.instance.GetProductByName(p.id)));

			ScreenStore.DoInAppPurchase(packs[0].id);
			EngineLoop.Step(0.02f);

			Assert.StartsWith("IAP_Error", DialogGeneric.instance.m_description.text);
			Assert.True(DialogGeneric.instance.IsVisible());
			Assert.False(ScreenLoadingModal.instance.IsVisible());
			Assert.Equal(20, PlayerProfile.gameData.pocket.tokens);
			Assert.Null(EngineLoop.lastException);
		}
		finally
		{
			server.Stop();
		}
	}

	// A race won, sent as ScreenResults sends it; the chest it hands goes into the first free slot.
	private static Chest WinRace()
	{
		MsgReturnSendRaceResults result = null;
		ManagerNetwork.instance.SendRaceResults(0, 1, 1, null, r => result = r, e => { });
		Assert.True(ServerTests.StepUntil(() => result != null));
		Slots slots = PlayerProfile.gameData.slots;
		bool placed = false;
		ManagerNetwork.instance.ManagePlayerChests(slots.GetFirstEmptySlot() + 1, s =>
		{
			slots.chests = s.chests;
			slots.RefreshTimers();
			placed = true;
		}, e => { });
		Assert.True(ServerTests.StepUntil(() => placed));
		return result.NewChest;
	}

	// Offer C bought with tokens, its instant chest opened as the home screen opens it and tapped through.
	private static void OpenOffer(string offer)
	{
		ScreenOpenChest open = BuyAndShowOffer(offer);
		open.OnPressContinue();
		open.OnPressContinue();
		open.OnPressContinue();
		EngineLoop.Step(0.02f);
	}

	// The offer bought and its chest opened on the chest screen, up to its first tap.
	private static ScreenOpenChest BuyAndShowOffer(string offer)
	{
		MsgReturnBuyChestOffer bought = null;
		ManagerNetwork.instance.BuyChestOffer(offer, r => bought = r, e => { });
		Assert.True(ServerTests.StepUntil(() => bought != null));
		ScreenMyChests.OpenInstantChest(bought.InstantChests[0]);
		ScreenOpenChest open = ScreenOpenChest.instance;
		Assert.True(ServerTests.StepUntil(() => open.m_state == OpenChestState.TapToOpen && open.m_uiWindow.IsInteractable));
		return open;
	}

	// The server stand-in started on a data file whose content is edited first.
	private GameServer.Server ServerWith(Action<JToken> edit)
	{
		string data = Path.Combine(dataPath, "server.json");
		GameServer.Server.Start(0, data).Stop();
		JObject store = JObject.Parse(File.ReadAllText(data));
		edit(store["content"]);
		File.WriteAllText(data, store.ToString());
		return GameServer.Server.Start(0, data);
	}

	// The screens these jobs open, with blank widgets in their fields, under the UI root with the screen manager;
	// the tutorial and analytics managers; the chest model the chest screens load and the prefabs they show.
	private static void ChestScreens()
	{
		GameObject root = new GameObject("UI Root");
		root.AddComponent<UIRoot>();
		Background(root);
		ScreenLoadingModal loading = RaceScene.Screen<ScreenLoadingModal>(root);
		loading.m_trackContainer = Widget<Transform>(loading);
		loading.m_background = Widget<UISprite>(loading);
		DialogGeneric dialog = RaceScene.Screen<DialogGeneric>(root);
		dialog.m_title = Widget<UILabel>(dialog);
		dialog.m_description = Widget<UILabel>(dialog);
		dialog.m_confirmContainer = Widget<Transform>(dialog).gameObject;
		dialog.m_informContainer = Widget<Transform>(dialog).gameObject;
		dialog.m_buttonYesLabel = Widget<UILabel>(dialog);
		dialog.m_buttonNoLabel = Widget<UILabel>(dialog);
		Shown<ScreenOpenChest>(root).m_scrollItems.gameObject.AddComponent<UIPanel>();
		Shown<ScreenCarReward>(root);
		ScreenMyChests chests = RaceScene.Screen<ScreenMyChests>(root);
		chests.m_blockerWidget = Widget<UIBlockerWidget>(chests);
		new GameObject("ScreenManager").AddComponent<ScreenManager>();
		new GameObject("ManagerTutorial").AddComponent<ManagerTutorial>();
		new GameObject("ManagerAnalytics").AddComponent<ManagerAnalytics>();
		ChestModel();
		PrefabEntity prefabs = ScriptableObject.CreateInstance<PrefabEntity>();
		prefabs.kartBody = new Material(Shader.Find("Standard"));
		ItemChestGridElement item = TrackScene.Blank<ItemChestGridElement>();
		ColorIconTextures paint = TrackScene.Blank(TrackScene.Blank(item.m_itemElement).m_colorIconTextures);
		paint.m_slots = new[] { Widget<UISprite>(paint), Widget<UISprite>(paint), Widget<UISprite>(paint) };
		TrackScene.Blank(item.m_ticketsElement);
		item.m_itemElement.m_rarityWidgetsMaterial = new UIWidget[0];
		prefabs.itemChestGridElement = item.gameObject;
		PrefabManager.PrefabEntity = prefabs;
	}

	// The background screen the menu screens show, its colour backgrounds a plain child.
	internal static void Background(GameObject root)
	{
		ScreenBackground background = RaceScene.Screen<ScreenBackground>(root);
		background.m_blueBG = background.m_greenBG = background.m_whiteBG = Widget<Transform>(background);
	}

	// The model of a T1 chest, as the chest screens load it, with the cap a theme paints.
	internal static void ChestModel()
	{
		GameObject chest = new GameObject("Chest");
		UIChest model = chest.AddComponent<UIChest>();
		model.m_animator = chest.AddComponent<Animator>();
		model.m_chestCap = chest.AddComponent<MeshRenderer>();
		Resources.Provide("Chests/T1/Chest", chest);
	}

	// A screen of the scene under the UI root, with blank widgets, whose window fades in and takes taps.
	internal static T Shown<T>(GameObject root) where T : ScreenBase
	{
		T screen = TrackScene.Blank<T>();
		screen.transform.SetParent(root.transform, false);
		return screen;
	}

	// The garage's cauldron panel with blank widgets.
	private static ScreenCauldron CauldronScreen()
	{
		GameObject go = new GameObject("Cauldron");
		go.SetActive(false);
		ScreenCauldron cauldron = go.AddComponent<ScreenCauldron>();
		cauldron.m_emptyButton = Widget<UIButton>(cauldron);
		cauldron.m_improveButton = Widget<UIButton>(cauldron);
		cauldron.m_totalLevelsLabel = Widget<UILabel>(cauldron);
		cauldron.m_cauldron_label = Widget<UILabel>(cauldron);
		cauldron.m_magicBar_container = Widget<Transform>(cauldron);
		cauldron.m_magicBar_label = Widget<UILabel>(cauldron);
		cauldron.m_magicBar_fill = Widget<UISprite>(cauldron);
		cauldron.m_curItem = TrackScene.Blank(Widget<ItemCauldronGridElement>(cauldron));
		cauldron.m_curItem.m_rarityWidgetsMaterial = new UIWidget[0];
		ColorIconTextures paint = TrackScene.Blank(cauldron.m_curItem.m_colorIconTextures);
		paint.m_slots = new[] { Widget<UISprite>(paint), Widget<UISprite>(paint), Widget<UISprite>(paint) };
		go.SetActive(true);
		return cauldron;
	}

	private static T Widget<T>(Component parent) where T : Component
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.transform.SetParent(parent.transform, false);
		return typeof(T) == typeof(Transform) ? (T)(Component)go.transform : go.AddComponent<T>();
	}
}
