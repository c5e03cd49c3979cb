// Stand-in for the game server's chests, chests shop and cauldron: answers worked out from the content
// (Content.cs), the request and the stored player.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	// A chest the player holds: the game's Chest, with the time it is ready at, the parts it holds and, for an offer's
	// chest, the offer's minimums of undead, epic and rare parts.
	internal class StoredChest
	{
		public string id = "";
		public string type = "";
		public string theme = "";
		public int tokens;
		public int parts;
		public int rareMin;
		public int epicMin;
		public int undeadMin;
		public long readyAt; // Unix milliseconds

		public static long NowMs()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}

		// As the game reads it: readyOn is the seconds left, rounded up. The game counts them down and shows the chest
		// ready once under a second is left, as IsReady takes it.
		public JObject ToJson()
		{
			return new JObject { ["id"] = id, ["type"] = type, ["theme"] = theme, ["tokens"] = tokens, ["readyOn"] = Math.Max(0, (readyAt - NowMs() + 999) / 1000) };
		}

		// The car of the chest's theme (a KartName), or null for any car ("*").
		public string Car()
		{
			return theme.Length > 0 && theme != "*" ? theme : null;
		}

		// Ready as Chest.GetRemainingSeconds reads it: its whole seconds left, cut down, are 0.
		public bool IsReady()
		{
			return readyAt - NowMs() < 1000;
		}
	}

	// A player's chests: the four slots (GameVars.numChestSlots; an empty type is a free slot), the instant chests,
	// the chest won in the last race until pmc puts it into a slot, and how many have been opened.
	internal class PlayerChests
	{
		public StoredChest[] slots = Enumerable.Range(0, Server.ChestSlots).Select(i => new StoredChest()).ToArray();
		public List<StoredChest> instant = new List<StoredChest>();
		public StoredChest won;
		public int opened;
	}

	public sealed partial class Server
	{
		// Result code E09: too few tokens.
		private const string TooFewTokens = "E09";

		private static string NewId()
		{
			return Guid.NewGuid().ToString("N").Substring(0, 8);
		}

		// srr: a won race hands a chest, whose timer starts now; it waits for pmc to put it into a slot.
		private JObject WinChest(Player player)
		{
			Content content = m_store.content;
			player.chests.won = new StoredChest { id = NewId(), type = content.raceChestType, theme = "*", tokens = content.chestTokens, parts = content.chestParts, readyAt = StoredChest.NowMs() + content.chestSeconds * 1000L };
			return player.chests.won.ToJson();
		}

		// pmc: the chest won last goes into slot C (1 is the first), over what was there; answers the slots.
		private Answer ManageChests(Player player, Request req)
		{
			PlayerChests chests = player.chests;
			int slot = req.GetInt("C") - 1;
			bool placed = chests.won != null && slot >= 0 && slot < chests.slots.Length;
			if (placed)
			{
				chests.slots[slot] = chests.won;
				chests.won = null;
			}
			return Reply(Ok, new JObject { ["Slots"] = Slots(player) }, placed);
		}

		// poc: opens chest C, of a slot once it is ready (or before, for its tokens, when T is 1) or an instant chest;
		// what it holds (ChestItems) and its tickets go to the garage and pocket.
		private Answer OpenChest(Player player, Request req)
		{
			PlayerChests chests = player.chests;
			string id = req.Get("C");
			int slot = Array.FindIndex(chests.slots, c => c.type.Length > 0 && c.id == id);
			StoredChest chest = slot >= 0 ? chests.slots[slot] : chests.instant.Find(c => c.id == id);
			bool early = chest != null && !chest.IsReady();
			if (chest == null || (early && req.GetInt("T") != 1))
			{
				return Reply("E08");
			}
			if (early)
			{
				if (player.pocket.tokens < chest.tokens)
				{
					return Reply(TooFewTokens);
				}
				player.pocket.tokens -= chest.tokens;
			}
			if (slot >= 0)
			{
				chests.slots[slot] = new StoredChest();
			}
			else
			{
				chests.instant.Remove(chest);
			}
			List<KartPartStats> parts = new List<KartPartStats>();
			KartColor paint;
			JArray items = ChestItems(player, chest, parts, out paint);
			chests.opened++;
			player.pocket.tickets += m_store.content.chestTickets;
			// One part of each kind of the theme's car and a paint complete that car: a new car when the player has none
			// of its id, else the selected car is asked to equip them (the game takes the first part of each kind).
			string newCarId = "";
			int askEquipAll = 0;
			string theme = chest.Car();
			if (paint != null && theme != null && StarterParts.All(k => parts.Exists(p => p.part == k)))
			{
				if (!player.garage.cars.Exists(c => c.id == theme))
				{
					KartCar car = new KartCar { id = theme, color = paint.id };
					foreach (string kind in StarterParts)
					{
						SetCarPart(car, kind, parts.Find(p => p.part == kind).id);
					}
					player.garage.cars.Add(car);
					newCarId = car.id;
				}
				else if (player.garage.selCarId == theme)
				{
					askEquipAll = 1;
				}
			}
			return Reply(Ok, new JObject { ["ChestId"] = chest.id, ["NewCarId"] = newCarId, ["NewTickets"] = m_store.content.chestTickets, ["NewItems"] = items, ["AskEquipAll"] = askEquipAll }, true);
		}

		// What a chest holds, added to the garage: its new level-1 parts, of its theme's car (for "*", of the player's own
		// cars in turn), of each kind in turn, the first undeadMin undead, then epicMin epic and rareMin rare, the rest
		// normal; then the content's next paint, if it lists any. The parts come first, as the game reads them.
		private JArray ChestItems(Player player, StoredChest chest, List<KartPartStats> parts, out KartColor paint)
		{
			int opened = player.chests.opened;
			List<string> cars = player.garage.parts.Select(p => p.car).DefaultIfEmpty(StarterPart(StarterParts[0]).car).Distinct().ToList();
			JArray items = new JArray();
			for (int i = 0; i < chest.parts; i++)
			{
				string kind = StarterParts[(opened + i) % StarterParts.Length];
				KartPartStats part = new KartPartStats(StarterPart(kind)) { car = chest.Car() ?? cars[(opened + i) % cars.Count] };
				part.rarity = i < chest.undeadMin ? "Undead" : i < chest.undeadMin + chest.epicMin ? "Epic" : i < chest.undeadMin + chest.epicMin + chest.rareMin ? "Rare" : "Normal";
				part.id = part.car + "_" + part.rarity + "_" + kind + "_" + NewId();
				parts.Add(part);
				items.Add(new JObject { ["ItemType"] = "Part", ["NewPart"] = JObject.FromObject(part) });
			}
			player.garage.parts.AddRange(parts);
			List<KartColor> paints = m_store.content.chestPaints;
			paint = paints.Count > 0 ? JObject.FromObject(paints[opened % paints.Count]).ToObject<KartColor>() : null;
			if (paint != null)
			{
				paint.id += "_" + NewId();
				player.garage.colors.Add(paint);
				items.Add(new JObject { ["ItemType"] = "Color", ["NewColor"] = JObject.FromObject(paint) });
			}
			return items;
		}

		// bco: offer C, for its tokens, hands an instant chest of its type, theme, parts and minimums.
		private Answer BuyChestOffer(Player player, Request req)
		{
			ChestOffer offer = m_store.content.chestOffers.Find(o => o.id == req.Get("C"));
			if (offer == null)
			{
				return Reply("E08");
			}
			if (player.pocket.tokens < offer.tokens)
			{
				return Reply(TooFewTokens);
			}
			player.pocket.tokens -= offer.tokens;
			StoredChest chest = GiveInstantChest(player, offer.type, offer.theme, offer.carParts);
			chest.rareMin = offer.rareMin;
			chest.epicMin = offer.epicMin;
			chest.undeadMin = offer.undeadMin;
			return Reply(Ok, new JObject { ["InstantChests"] = new JArray(chest.ToJson()) }, true);
		}

		// An instant chest handed to the player (an offer bought, a league up): it opens at once.
		private static StoredChest GiveInstantChest(Player player, string type, string theme, int parts)
		{
			StoredChest chest = new StoredChest { id = NewId(), type = type, theme = theme, parts = parts };
			player.chests.instant.Add(chest);
			return chest;
		}

		// puc's Activate, as Garage.GetCauldronMagic counts it with the content's magic table: the magic of the melted
		// parts and colours, with what was left, buys the target's next levels; what remains is kept. Answers the level.
		private int LevelByMagic(Player player, List<KartPartStats> parts, List<KartColor> colors, string rarity, int level)
		{
			global::Garage.Cauldron.Magic table = m_store.content.cauldronMagic;
			int magic = player.garage.magicLeft;
			parts.ForEach(p => magic += table.GetMagic(global::Garage.Cauldron.Magic.Mode.Sell, Rarity(p.rarity), p.level));
			colors.ForEach(c => magic += table.GetMagic(global::Garage.Cauldron.Magic.Mode.Sell, Rarity(c.rarity), player.info.level));
			int cost;
			while ((cost = table.GetMagic(global::Garage.Cauldron.Magic.Mode.Buy, Rarity(rarity), level + 1)) > 0 && magic >= cost)
			{
				magic -= cost;
				level++;
			}
			player.garage.magicLeft = magic;
			return level;
		}

		private static KartPartRarity Rarity(string rarity)
		{
			KartPartRarity value;
			return Enum.TryParse(rarity, true, out value) ? value : KartPartRarity.Normal;
		}
	}
}
