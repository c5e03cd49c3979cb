// Stand-in for the game server's chests, chests shop and cauldron: answers worked out from the content
// (Content.cs), the request and the stored player.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	// A chest the player holds: the game's Chest, with the time it is ready at (Unix seconds) and the parts it holds.
	internal class StoredChest
	{
		public string id = "";
		public string type = "";
		public string theme = "";
		public int tokens;
		public int parts;
		public long readyAt; // Unix milliseconds

		public static long NowMs()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}

		// As the game reads it: readyOn is the seconds left, rounded up, so that it never reads ready before its time.
		public JObject ToJson()
		{
			return new JObject { ["id"] = id, ["type"] = type, ["theme"] = theme, ["tokens"] = tokens, ["readyOn"] = Math.Max(0, (readyAt - NowMs() + 999) / 1000) };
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

		// poc: opens chest C, of a slot once its time is up (or before, for its tokens, when T is 1) or an instant
		// chest; its new parts (copies at level 1 of the player's own, in turn) and tickets go to the garage and pocket.
		private Answer OpenChest(Player player, Request req)
		{
			PlayerChests chests = player.chests;
			string id = req.Get("C");
			int slot = Array.FindIndex(chests.slots, c => c.type.Length > 0 && c.id == id);
			StoredChest chest = slot >= 0 ? chests.slots[slot] : chests.instant.Find(c => c.id == id);
			bool early = chest != null && StoredChest.NowMs() < chest.readyAt;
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
			List<KartPartStats> own = new List<KartPartStats>(player.garage.parts);
			JArray items = new JArray();
			for (int i = 0; i < chest.parts && own.Count > 0; i++)
			{
				KartPartStats source = own[(chests.opened + i) % own.Count];
				KartPartStats part = new KartPartStats(source) { id = source.car + "_" + source.rarity + "_" + source.part + "_" + NewId(), level = 1, inCauldron = 0 };
				player.garage.parts.Add(part);
				items.Add(new JObject { ["ItemType"] = "Part", ["NewPart"] = JObject.FromObject(part) });
			}
			chests.opened++;
			player.pocket.tickets += m_store.content.chestTickets;
			return Reply(Ok, new JObject { ["ChestId"] = chest.id, ["NewCarId"] = "", ["NewTickets"] = m_store.content.chestTickets, ["NewItems"] = items, ["AskEquipAll"] = 0 }, true);
		}

		// bco: offer C, for its tokens, hands an instant chest of its type.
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
