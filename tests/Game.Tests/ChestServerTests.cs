using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

// Chests, the chests shop, the token store and the cauldron against the server stand-in: won and bought chests
// opened through the chest screens, offers bought with tokens, token packs offered for sale, parts melted into a
// target's levels.
public class ChestServerTests : GameTest
{
	[Fact]
	public void WonChestOpensAfterItsTimerAndOneOpenedEarlyWithTooFewTokensStaysAfterARestart()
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

			// Once its timer has run, the chest opens from its slot with a new part of the player's kart and tickets.
			Thread.Sleep(2100);
			Chest second = WinRace();
			GameObject slotObject = new GameObject("Slot");
			slotObject.SetActive(false);
			ChestGridElement slot = slotObject.AddComponent<ChestGridElement>();
			slot.m_chest = slots.chests[0];
			slotObject.AddComponent<ScreenMyChests>().OnPressSlotChest(slot, 0);
			Assert.True(ServerTests.StepUntil(() => PlayerProfile.gameData.garage.parts.Count == 7));
			KartPartStats part = PlayerProfile.gameData.garage.parts[6];
			Assert.Equal(new object[] { "CarAdventure", 1, 5 }, new object[] { part.car, part.level, PlayerProfile.gameData.pocket.tickets });
			Assert.True(slots.IsSlotEmpty(0));
			Assert.True(ScreenOpenChest.instance.IsVisible());
			Assert.Null(EngineLoop.lastException);

			// The second chest, opened early for more tokens than the player has, is refused.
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
			Assert.Equal(new[] { "", second.id }, new[] { slots.chests[0].type, slots.chests[1].id });
			Assert.Equal(new[] { 1, 5, 20 }, new[] { slots.openedChests, PlayerProfile.gameData.pocket.tickets, PlayerProfile.gameData.pocket.tokens });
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

	// The screens these jobs open, with blank widgets in their fields, under the UI root with the screen manager;
	// the tutorial and analytics managers; and the chest model the chest screens load.
	private static void ChestScreens()
	{
		GameObject root = new GameObject("UI Root");
		root.AddComponent<UIRoot>();
		ScreenBackground background = RaceScene.Screen<ScreenBackground>(root);
		background.m_blueBG = background.m_greenBG = background.m_whiteBG = Widget<Transform>(background);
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
		ScreenOpenChest open = RaceScene.Screen<ScreenOpenChest>(root);
		open.m_blockerWidget = Widget<UIBlockerWidget>(open);
		open.m_tapLabel = Widget<UILabel>(open);
		open.m_chestContainer = Widget<Transform>(open).gameObject;
		open.m_itemAnimTrans = Widget<Transform>(open);
		open.m_scrollItems = Widget<UIScrollView>(open);
		open.m_scrollItems.gameObject.AddComponent<UIPanel>();
		open.m_gridItems = Widget<UIGrid>(open);
		open.m_scrollDrag = Widget<UIDragScrollView>(open);
		new GameObject("ScreenManager").AddComponent<ScreenManager>();
		new GameObject("ManagerTutorial").AddComponent<ManagerTutorial>();
		new GameObject("ManagerAnalytics").AddComponent<ManagerAnalytics>();
		GameObject chest = new GameObject("Chest");
		chest.AddComponent<UIChest>().m_animator = chest.AddComponent<Animator>();
		Resources.Provide("Chests/T1/Chest", chest);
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
