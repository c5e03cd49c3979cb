// Stand-in for the game server's content: what only the real server decides, kept plain and small in the
// store's data file, where the person running the stand-in can edit it.
using System.Collections.Generic;

namespace GameServer
{
	internal class Content
	{
		// Chests: a won race hands a chest of raceChestType (the game loads its model from "Chests/<type>/Chest"),
		// ready after chestSeconds or opened early for chestTokens; an opened chest holds chestParts new level-1
		// parts (an offer's chest its carParts, of its theme's car), one of chestPaints in turn and chestTickets
		// tickets. chestColors are the colours of the chests' themes, by name (a KartName). Paints and colours are
		// the game's KartColor. A new player starts with startTokens.
		public string raceChestType = "T1";
		public int chestSeconds = 2;
		public int chestTokens = 30;
		public int chestParts = 1;
		public int chestTickets = 5;
		public List<KartColor> chestColors = new List<KartColor>();
		public List<KartColor> chestPaints = new List<KartColor>
		{
			Paint("1", "Rare", "#C81E1E", "#F0F0F0", "#202020"),
			Paint("2", "Normal", "#1E50C8", "#F0C81E", "#F0F0F0")
		};
		public int startTokens = 20;
		// The chests shop's offers, bought with tokens; each hands an instant chest of its type.
		public List<ChestOffer> chestOffers = new List<ChestOffer>
		{
			new ChestOffer { id = "offer1", type = "T1", theme = "*", tokens = 15, carParts = 2 }
		};
		// The token packs, under the game's product ids (g_Globals.ProductName).
		public List<PackOfTokens> packsOfTokens = new List<PackOfTokens>
		{
			new PackOfTokens { id = "tokens1", tokens = 100, price = "0.99" },
			new PackOfTokens { id = "tokens2", tokens = 550, price = "4.99" },
			new PackOfTokens { id = "tokens3", tokens = 1200, price = "9.99" },
			new PackOfTokens { id = "tokens4", tokens = 2500, price = "19.99" },
			new PackOfTokens { id = "tokens5", tokens = 6500, price = "49.99" },
			new PackOfTokens { id = "tokens6", tokens = 14000, price = "99.99" }
		};
		// The cauldron's magic table (Garage.Cauldron.Magic): what a part put in gives (sell) and what the target's
		// next level costs (buy), by rarity; with no growth set, every level costs the same.
		public global::Garage.Cauldron.Magic cauldronMagic = new global::Garage.Cauldron.Magic
		{
			sell_Min_Normal = 10, buy_Min_Normal = 20,
			sell_Min_Rare = 20, buy_Min_Rare = 40,
			sell_Min_Epic = 40, buy_Min_Epic = 80,
			sell_Min_Undead = 80, buy_Min_Undead = 160
		};
		// Story mode: the stored tracks that are its stages, in order (16 a world, the last of each world its boss
		// level), and each world's boss (GameModeLoader knows PACO, MUU, BABA and PEOPEO); one world per boss.
		public List<int> storyStages = new List<int>();
		public List<string> worldBosses = new List<string> { "PACO", "MUU", "BABA", "PEOPEO" };
		// The cups season: its cups with their stored tracks and rewards, and the leagues its points reach.
		public ContentSeason season = new ContentSeason();
		// The story stages that have a rival: the stage (1 the first) and the rival's kart (a KartName).
		public List<StoryMode.StoryNPC> storyNPCs = new List<StoryMode.StoryNPC>();
		// The game's latest version (the start asks to download it when it is above the game's own), the story level
		// (0 the first stage) whose unlock asks the player for a review, the XP a race gives, and the tokens a refill of
		// story lives or cup tickets costs.
		public string latestGameVersion = "1.0";
		public int askForReviewLevel = 3;
		public int raceXp = 100;
		public Products.LivesSystem livesSystem = new Products.LivesSystem { refillLivesStory = 10, refillLivesOnlineCups = 10 };

		// A paint of three colours, with the shine of the game's default colour (Data/kartData).
		private static KartColor Paint(string id, string rarity, string color1, string color2, string color3)
		{
			return new KartColor
			{
				id = id, name = "", index = int.Parse(id), rarity = rarity,
				color1_Color = color1, color1_SpecColor = "#808080", color1_RimColor = "#808080", color1_ReflectColor = "#000000",
				color2_Color = color2, color2_SpecColor = "#808080", color2_RimColor = "#808080", color2_ReflectColor = "#000000",
				color3_Color = color3, color3_SpecColor = "#808080", color3_RimColor = "#808080", color3_ReflectColor = "#000000"
			};
		}
	}
}
