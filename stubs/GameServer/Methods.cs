// Stand-in for the game server's methods: each v1.0/<method>.php answer, computed from the request and the store.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public sealed partial class Server
	{
		// Values only the server decides: the plainest the game's code accepts.
		private const int StoryLivesMax = 5;
		private const int CupLivesMax = 5;
		private const int LivesRegenSeconds = 1800;
		internal const int ChestSlots = 4;
		private const int LevelsPerWorld = 16;
		private const int ChestsShopEndsOnSeconds = 24 * 3600;
		private const int MsPerFrame = 20; // Time.fixedDeltaTime: one recorded ghost frame
		private const int XpMinValue = 1000;
		private const double XpGP = 1.059;
		private const double XpFactorCurve = 30000;
		private const int XpFactorLevel = 50;
		private const int MaxPlayerLevel = 9999;
		private const double TrackFeaturedMinRate = 4.5;

		// Result codes: OK, E06 unknown player (ManagerNetwork then makes a new account), E07 unknown track,
		// E08 not allowed (another player's track, no chest or offer, no cauldron target, a world the stars don't reach,
		// nothing ended to collect), E09 too few tokens (Chests.cs), E10 nothing to level up, E11 purchase not paid.
		private const string Ok = "OK";

		private static readonly string[] TutorialSteps = { "Controls", "StoryMap", "ChestsOpen", "GarageEquip" };
		private static readonly string[] UnlockUIs = { "ScreenRaceHUB", "ScreenMyTracks", "ScreenChampionship", "ButtonProfile", "ButtonMenu", "ButtonChests", "ButtonGarage", "ButtonSeason", "Cauldron" };
		private static readonly string[] StarterParts = { "Cockpit", "Front", "Rear", "FrontWheel", "RearWheel", "Spoiler" };

		private static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		private Answer Dispatch(string method, Request req)
		{
			if (method == "cnp")
			{
				return CreateNewPlayer(req);
			}
			Player player = m_store.FindPlayer(req.Get("I"), req.Get("P"));
			if (player == null)
			{
				return method == "gts" ? new Answer() : Reply("E06");
			}
			switch (method)
			{
				case "spi": return SetPlayerInfo(player, req);
				case "gpd": return GetPlayerData(player);
				case "sat": return SaveTrack(player, req);
				case "lit": return ListTracks(player, req);
				case "gtd": return GetTrackData(req);
				case "gts": return GetTrackScreenshot(req);
				case "srr": return SendRaceResults(player, req);
				case "rrr": return RetrieveRaceResults(player, req);
				case "psg": return SaveGarage(player, req);
				case "poc": return OpenChest(player, req);
				case "pmc": return ManageChests(player, req);
				case "plu": return LevelUp(player);
				case "slu": return LeagueUp(player);
				case "puc": return UseCauldron(player, req);
				case "puw": return UnlockWorld(player, req);
				case "tsv": return TutorialSetValue(player, req);
				case "psr": return SendRating(player, req);
				case "rte":
				case "rge":
					// Reports: nothing to keep, so just OK.
					return Reply(Ok);
				case "ecd": return EndedCupDone(player, req);
				case "esd": return EndedSeasonDone(player, req);
				case "prl": return RefillLives(player, req);
				case "bco": return BuyChestOffer(player, req);
				case "lap": return ListAvailableProducts(player);
				case "vpp": return Reply("E11"); // billing: never paid
			}
			return new Answer();
		}

		private static Answer Reply(string ret, JObject fields = null, bool changed = false)
		{
			JObject json = new JObject { ["Ret"] = ret };
			if (fields != null)
			{
				json.Merge(fields);
			}
			return new Answer { json = json, changed = changed };
		}

		// --- Players ---

		private Answer CreateNewPlayer(Request req)
		{
			string key = req.Get("K");
			Player player = key.Length > 0 ? m_store.players.Find(p => p.createKey == key) : null;
			bool changed = false;
			if (player == null)
			{
				player = NewPlayer(key, req);
				m_store.players.Add(player);
				changed = true;
			}
			return Reply(Ok, new JObject { ["I"] = player.id, ["P"] = player.passcode, ["T"] = player.info.token }, changed);
		}

		private Player NewPlayer(string key, Request req)
		{
			Player player = new Player();
			player.id = (m_store.nextPlayerId++).ToString();
			player.passcode = Guid.NewGuid().ToString("N").Substring(0, 16);
			player.createKey = key;
			player.info.token = Guid.NewGuid().ToString("N");
			player.info.fbId = req.Get("PF");
			player.info.gameName = req.GetEscaped("PN").Trim();
			player.info.gameImage = req.GetInt("PI");
			player.info.gameColor = req.GetInt("PC");
			player.info.level = 1;
			player.pocket.tokens = m_store.content.startTokens;
			long now = Now();
			player.storyLives = new Lives { count = StoryLivesMax, regenStart = now };
			player.cupLives = new Lives { count = CupLivesMax, regenStart = now };
			player.unlockedWorlds.Add(1);
			foreach (string step in TutorialSteps)
			{
				player.tutorialChecklist.Add(new TutorialItem { key = step });
			}
			foreach (string ui in UnlockUIs)
			{
				player.unlockUI.Add(new TutorialItem { key = ui });
			}
			// One starting kart: six level-1 normal parts of the first kart with even stats, the default colour.
			KartCar car = new KartCar { id = "1", color = "0" };
			foreach (string part in StarterParts)
			{
				KartPartStats stats = StarterPart(part);
				player.garage.parts.Add(stats);
				car = SetCarPart(car, part, stats.id);
			}
			player.garage.cars.Add(car);
			player.garage.selCarId = car.id;
			return player;
		}

		private static KartCar SetCarPart(KartCar car, string part, string id)
		{
			switch (part)
			{
				case "Cockpit": car.cockpit = id; break;
				case "Front": car.front = id; break;
				case "Rear": car.rear = id; break;
				case "FrontWheel": car.frontwheel = id; break;
				case "RearWheel": car.rearwheel = id; break;
				case "Spoiler": car.spoiler = id; break;
			}
			return car;
		}

		private Answer SetPlayerInfo(Player player, Request req)
		{
			player.info.fbId = req.Get("PF");
			player.info.gameName = req.GetEscaped("PN").Trim();
			player.info.gameImage = req.GetInt("PI");
			player.info.gameColor = req.GetInt("PC");
			return Reply(Ok, null, true);
		}

		private Answer GetPlayerData(Player player)
		{
			long now = Now();
			player.storyLives.Refresh(StoryLivesMax, LivesRegenSeconds, now);
			player.cupLives.Refresh(CupLivesMax, LivesRegenSeconds, now);
			JObject garage = new JObject
			{
				["parts"] = JArray.FromObject(player.garage.parts),
				["colors"] = JArray.FromObject(player.garage.colors),
				["cars"] = JArray.FromObject(player.garage.cars),
				["cauldron"] = new JObject
				{
					["magicLeft"] = player.garage.magicLeft,
					["magic"] = JObject.FromObject(m_store.content.cauldronMagic),
					["targetItemId"] = player.garage.targetItemId,
					["targetItemType"] = player.garage.targetItemType
				},
				["selCarId"] = player.garage.selCarId
			};
			JArray levels = new JArray();
			foreach (StoryLevel level in player.storyLevels)
			{
				levels.Add(new JObject { ["trackId"] = level.trackId, ["stars"] = level.stars, ["index"] = level.index, ["starsAnim"] = false, ["starsOld"] = 0 });
			}
			JArray worldStars = new JArray();
			for (int w = 0; w < m_store.content.worldBosses.Count; w++)
			{
				worldStars.Add(WorldStars(w));
			}
			JObject storyMode = new JObject
			{
				["livesRegenSeconds"] = player.storyLives.RegenSeconds(StoryLivesMax, now),
				["livesCount"] = player.storyLives.count,
				["levels"] = levels,
				["unlockedWorlds"] = JArray.FromObject(player.unlockedWorlds),
				["worldStars"] = worldStars,
				["worldBosses"] = JArray.FromObject(m_store.content.worldBosses),
				["storyNPCs"] = JArray.FromObject(m_store.content.storyNPCs),
				["levelsToUnlockNow"] = new JArray()
			};
			JObject season = SeasonData(player, now); // before the trophy room: an ended cup or season hands its trophy
			JObject fields = new JObject
			{
				["GameVars"] = GameVars(),
				["PlayerInfo"] = JObject.FromObject(player.info),
				["Pocket"] = JObject.FromObject(player.pocket),
				["TrophyRoom"] = new JObject { ["trophies"] = JArray.FromObject(player.trophies) },
				["Garage"] = garage,
				["StoryMode"] = storyMode,
				["Season"] = season,
				["Tutorial"] = new JObject { ["tutorialChecklist"] = JArray.FromObject(player.tutorialChecklist), ["unlockUI"] = JArray.FromObject(player.unlockUI) },
				["Slots"] = Slots(player),
				["Products"] = Products(),
				["ChestsShop"] = ChestsShop()
			};
			return Reply(Ok, fields, true);
		}

		private JObject GameVars()
		{
			return new JObject
			{
				["livesStoryRegenSeconds"] = LivesRegenSeconds,
				["livesStoryMax"] = StoryLivesMax,
				["livesCupsRegenSeconds"] = LivesRegenSeconds,
				["livesCupsMax"] = CupLivesMax,
				["latestGameVersion"] = m_store.content.latestGameVersion,
				["playerNameMinLen"] = 1,
				["playerNameMaxLen"] = 64,
				["trackNameMinLen"] = 1,
				["trackNameMaxLen"] = 64,
				["searchTextMaxLen"] = 64,
				["trackNumSkins"] = 2,
				["trackListMaxResults"] = 50,
				["trackListFilterModes"] = 3,
				["trackRatingMaxStars"] = 5,
				["trackFeaturedMinRate"] = TrackFeaturedMinRate,
				["trackScreenshotWidth"] = 512,
				["trackScreenshotHeight"] = 288,
				["trackMinParts"] = 9,
				["trackMaxParts"] = 100,
				["trackMaxObjects"] = 100,
				["trackMaxLaps"] = 3,
				["xpMinValue"] = XpMinValue,
				["xpGP"] = XpGP,
				["xpFactorCurve"] = XpFactorCurve,
				["xpFactorLevel"] = XpFactorLevel,
				["maxPlayerLevel"] = MaxPlayerLevel,
				["lastStoryLevelNum"] = Math.Max(0, StoryStages().Count - 1),
				["ghostErrorMin"] = 0.001,
				["ghostErrorMax"] = 1.0,
				["numChestSlots"] = ChestSlots,
				["levelsPerWorld"] = LevelsPerWorld,
				["askForReviewLevel"] = m_store.content.askForReviewLevel,
				["thumbDir"] = "",
				["youTubeHelpEditorURL"] = ""
			};
		}

		private JObject Products()
		{
			return new JObject
			{
				["packsOfTokens"] = JArray.FromObject(m_store.content.packsOfTokens),
				["packsOfTickets"] = new JArray(),
				["livesSystem"] = JObject.FromObject(m_store.content.livesSystem)
			};
		}

		private JObject ChestsShop()
		{
			return new JObject { ["endsOn"] = ChestsShopEndsOnSeconds, ["offers"] = JArray.FromObject(m_store.content.chestOffers) };
		}

		// The player's chest slots (with the seconds each chest has left), instant chests and opened count.
		private JObject Slots(Player player)
		{
			return new JObject
			{
				["openedChests"] = player.chests.opened,
				["chests"] = new JArray(player.chests.slots.Select(c => c.ToJson())),
				["instantChests"] = new JArray(player.chests.instant.Select(c => c.ToJson())),
				["chestColors"] = JArray.FromObject(m_store.content.chestColors)
			};
		}

		private static int ConvertXPToPlayerLevel(int xp)
		{
			// PlayerInfo.ConvertXPToPlayerLevel with the GameVars above.
			float cxp = xp;
			float xpCost = XpMinValue;
			int level = 1;
			while (cxp > xpCost)
			{
				cxp -= xpCost;
				if (level < XpFactorLevel)
				{
					xpCost *= (float)XpGP;
				}
				else
				{
					xpCost = (float)XpFactorCurve / level;
				}
				level++;
				if (level == MaxPlayerLevel)
				{
					break;
				}
			}
			return level;
		}

		private Answer LevelUp(Player player)
		{
			if (player.info.level >= MaxPlayerLevel || ConvertXPToPlayerLevel(player.info.xp) <= player.info.level)
			{
				return Reply("E10");
			}
			player.info.level++;
			return Reply(Ok, new JObject { ["PlayerInfo"] = JObject.FromObject(player.info) }, true);
		}

		// --- Tracks ---

		private Answer SaveTrack(Player player, Request req)
		{
			int id = req.GetInt("T");
			Track track = id > 0 ? m_store.FindTrack(id) : null;
			if (track != null && track.authorId != player.id)
			{
				return Reply("E08");
			}
			if (track == null)
			{
				track = new Track { id = m_store.nextTrackId++, authorId = player.id };
				m_store.tracks.Add(track);
			}
			track.name = req.GetEscaped("N").Trim();
			track.laps = req.GetInt("L");
			track.skin = req.GetInt("S");
			track.status = req.GetInt("R");
			track.data = req.Get("D");
			byte[] shot;
			if (req.files.TryGetValue("J", out shot))
			{
				track.screenshot = shot;
			}
			track.updatedAt = Now();
			return Reply(Ok, new JObject { ["TrackId"] = track.id }, true);
		}

		private float Rating(Track track)
		{
			List<TrackRating> list = m_store.ratings.FindAll(r => r.trackId == track.id);
			return list.Count == 0 ? 0f : (float)list.Average(r => r.stars);
		}

		// Each player's best result with a ghost on a track (and cup), fastest first.
		private List<RaceEntry> BestResults(int trackId, int cupId)
		{
			return m_store.results
				.Where(r => r.trackId == trackId && r.cupId == cupId && r.record.Length > 0)
				.GroupBy(r => r.playerId)
				.Select(g => g.OrderBy(r => r.raceTime).First())
				.OrderBy(r => r.raceTime)
				.ToList();
		}

		private JObject TrackEntity(Track track, Player viewer, long now)
		{
			Player author = m_store.players.Find(p => p.id == track.authorId);
			return new JObject
			{
				["id"] = track.id,
				["cupId"] = 0,
				["name"] = track.name,
				["skin"] = track.skin,
				["author"] = author != null ? author.info.gameName : "",
				["updated"] = Math.Max(0, now - track.updatedAt).ToString(),
				["plays"] = track.plays,
				["yourPlays"] = m_store.results.Count(r => r.trackId == track.id && r.playerId == viewer.id),
				["tickets"] = 0,
				["cupPlayers"] = 0,
				["cupPlace"] = 0,
				["cupBestTime"] = 0,
				["rating"] = Rating(track),
				["status"] = track.status,
				["laps"] = track.laps,
				["invalidCode"] = 0
			};
		}

		private Answer ListTracks(Player player, Request req)
		{
			int filter = req.GetInt("F");
			int sort = req.GetInt("S");
			string search = req.GetEscaped("T").Trim();
			int page = Math.Max(1, req.GetInt("C", 1));
			int max = Math.Max(1, req.GetInt("M", 50));
			IEnumerable<Track> tracks = m_store.tracks;
			switch (filter)
			{
				case 0: tracks = tracks.Where(t => t.authorId == player.id); break; // MyTracks
				case 2: tracks = tracks.Where(t => t.status == 1 && Rating(t) >= TrackFeaturedMinRate); break; // FeaturedTracks
				case 3: return ListStoryStages(player); // StoryMode
				case 4: return ListCupTracks(player); // Championships
				default: tracks = tracks.Where(t => t.status == 1); break; // DailyTracks, TrendingTracks
			}
			if (search.Length > 0)
			{
				tracks = tracks.Where(t => t.name.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0);
			}
			switch (sort)
			{
				case 1: tracks = tracks.OrderByDescending(Rating).ThenByDescending(t => t.id); break; // BestRated
				case 2: tracks = tracks.OrderByDescending(t => t.plays).ThenByDescending(t => t.id); break; // MostPlayed
				case 3: tracks = tracks.OrderBy(t => BestTime(t, int.MaxValue)).ThenBy(t => t.id); break; // ShortestRace
				case 4: tracks = tracks.OrderByDescending(t => BestTime(t, -1)).ThenBy(t => t.id); break; // LongestRace
				default: tracks = tracks.OrderByDescending(t => t.updatedAt).ThenByDescending(t => t.id); break; // MostRecent
			}
			List<Track> all = tracks.ToList();
			long now = Now();
			JArray list = new JArray();
			foreach (Track track in all.Skip((page - 1) * max).Take(max))
			{
				list.Add(TrackEntity(track, player, now));
			}
			return Reply(Ok, new JObject { ["tracks"] = list, ["page"] = page, ["count"] = list.Count, ["total"] = all.Count, ["cupResults"] = new JArray() });
		}

		private int BestTime(Track track, int none)
		{
			List<RaceEntry> best = BestResults(track.id, 0);
			return best.Count > 0 ? best[0].raceTime : none;
		}

		private Answer GetTrackData(Request req)
		{
			Track track = m_store.FindTrack(req.GetInt("T"));
			if (track == null)
			{
				return Reply("E07");
			}
			return Reply(Ok, new JObject { ["TrackId"] = track.id, ["TrackData"] = track.data });
		}

		private Answer GetTrackScreenshot(Request req)
		{
			Track track = m_store.FindTrack(req.GetInt("T"));
			if (track == null || track.screenshot == null || track.screenshot.Length == 0)
			{
				return new Answer(); // 404: the game's WWW reports an error
			}
			return new Answer { bytes = track.screenshot, contentType = "image/jpeg" };
		}

		private Answer SendRating(Player player, Request req)
		{
			int trackId = req.GetInt("T");
			TrackRating rating = m_store.ratings.Find(r => r.trackId == trackId && r.playerId == player.id);
			if (rating == null)
			{
				rating = new TrackRating { trackId = trackId, playerId = player.id };
				m_store.ratings.Add(rating);
			}
			rating.stars = req.GetInt("R");
			return Reply(Ok, null, true);
		}

		// --- Races ---

		private Answer SendRaceResults(Player player, Request req)
		{
			int trackId = req.GetInt("T");
			int cupId = req.GetInt("S");
			Track track = m_store.FindTrack(trackId);
			bool hasRecord = req.fields.ContainsKey("D");
			RaceEntry entry = new RaceEntry
			{
				raceId = "R" + (m_store.nextRaceId++),
				playerId = player.id,
				trackId = trackId,
				cupId = cupId
			};
			int personalRecord = 0;
			if (hasRecord)
			{
				entry.kart = req.Get("C");
				entry.record = req.Get("D");
				entry.frameCount = req.GetInt("F");
				entry.raceTime = entry.frameCount * MsPerFrame;
				List<RaceEntry> best = BestResults(trackId, cupId);
				RaceEntry mine = best.Find(r => r.playerId == player.id);
				personalRecord = mine == null || entry.raceTime < mine.raceTime ? 1 : 0;
				entry.place = best.Count(r => r.playerId != player.id && r.raceTime < entry.raceTime) + 1;
			}
			else
			{
				entry.place = req.GetInt("R");
			}
			m_store.results.Add(entry);
			if (track != null)
			{
				track.plays++;
			}
			player.info.xp += m_store.content.raceXp;
			JObject fields = new JObject
			{
				["RaceId"] = entry.raceId,
				["XP"] = m_store.content.raceXp,
				["Place"] = entry.place,
				["PersonalRecord"] = personalRecord,
				["AskForVote"] = track != null && track.status == 1 && track.authorId != player.id && !m_store.ratings.Exists(r => r.trackId == trackId && r.playerId == player.id) ? 1 : 0
			};
			// A story stage's result, sent without a ghost: its stars, the rivals, and a world's boss beaten its trophy.
			int stage = StoryStages().FindIndex(t => t.id == trackId);
			if (stage >= 0 && !hasRecord)
			{
				int starsAll = player.storyLevels.Sum(l => l.stars);
				int starsNow = entry.place >= 1 && entry.place <= 3 ? 4 - entry.place : 0;
				if (starsNow > 0)
				{
					StoryLevel level = player.storyLevels.Find(l => l.trackId == trackId);
					if (level == null)
					{
						player.storyLevels.Add(new StoryLevel { trackId = trackId, stars = starsNow, index = player.storyLevels.Count });
					}
					else
					{
						level.stars = Math.Max(level.stars, starsNow);
					}
				}
				JObject story = new JObject { ["StarsNow"] = starsNow, ["StarsAll"] = starsAll, ["StoryNPCs"] = JArray.FromObject(m_store.content.storyNPCs) };
				TrophyRoom.Trophy trophy = new TrophyRoom.Trophy { id = "STORY" + stage / LevelsPerWorld, context = "STORY", name = WorldBoss(stage) };
				if (starsNow > 0 && !string.IsNullOrEmpty(trophy.name) && HandTrophy(player, trophy))
				{
					story["NewTrophy"] = JObject.FromObject(trophy);
				}
				fields["StoryResult"] = story;
			}
			if (entry.place == 1)
			{
				fields["NewChest"] = WinChest(player);
			}
			return Reply(Ok, fields, true);
		}

		private Answer RetrieveRaceResults(Player player, Request req)
		{
			int trackId = req.GetInt("T");
			int cupId = req.GetInt("S");
			int mode = req.GetInt("M");
			long now = Now();
			JArray results = new JArray();
			if (mode == 2)
			{
				// AIData: a story race starts (the game takes a life), against the stage's AI karts.
				player.storyLives.Consume(StoryLivesMax, LivesRegenSeconds, now);
				results = StoryRaceOpponents(player, trackId);
			}
			else
			{
				if (mode == 1 && cupId > 0)
				{
					// GhostData of a cup track: the game takes a ticket life as the race starts.
					player.cupLives.Consume(CupLivesMax, LivesRegenSeconds, now);
				}
				foreach (RaceEntry entry in BestResults(trackId, cupId).Take(10))
				{
					Player racer = m_store.players.Find(p => p.id == entry.playerId);
					JObject info = racer != null ? JObject.FromObject(racer.info) : new JObject();
					JObject result = new JObject { ["PlayerInfo"] = info, ["RaceTime"] = entry.raceTime };
					if (mode != 0)
					{
						result["GhostRecord"] = new JObject
						{
							["id"] = entry.playerId,
							["record"] = entry.record,
							["kart"] = entry.kart,
							["playerInfo"] = info.DeepClone(),
							["frameCount"] = entry.frameCount
						};
					}
					results.Add(result);
				}
			}
			string payload = "P" + trackId + "-" + cupId + "-" + now;
			return Reply(Ok, new JObject { ["payload"] = payload, ["results"] = results }, mode == 2 || (mode == 1 && cupId > 0));
		}

		// Story lives, or cup tickets (M 1), refilled for the tokens the content's livesSystem asks.
		private Answer RefillLives(Player player, Request req)
		{
			bool cups = req.GetInt("M") == 1;
			int price = cups ? m_store.content.livesSystem.refillLivesOnlineCups : m_store.content.livesSystem.refillLivesStory;
			if (player.pocket.tokens < price)
			{
				return Reply(TooFewTokens);
			}
			player.pocket.tokens -= price;
			if (cups)
			{
				player.cupLives = new Lives { count = CupLivesMax, regenStart = Now() };
			}
			else
			{
				player.storyLives = new Lives { count = StoryLivesMax, regenStart = Now() };
			}
			return Reply(Ok, null, true);
		}

		// --- Garage, chests, story, tutorial, store ---

		private Answer SaveGarage(Player player, Request req)
		{
			List<KartCar> cars = new List<KartCar>();
			foreach (string entry in req.Get("G").Split(';'))
			{
				string[] ids = entry.Split(',');
				if (ids.Length == 8)
				{
					cars.Add(new KartCar { id = ids[0], cockpit = ids[1], front = ids[2], rear = ids[3], frontwheel = ids[4], rearwheel = ids[5], spoiler = ids[6], color = ids[7] });
				}
			}
			player.garage.cars = cars;
			player.garage.selCarId = req.Get("C");
			return Reply(Ok, new JObject { ["CarId"] = player.garage.selCarId }, true);
		}

		private Answer UseCauldron(Player player, Request req)
		{
			HashSet<string> partIds = new HashSet<string>(req.Get("LP").Split(',', StringSplitOptions.RemoveEmptyEntries));
			HashSet<string> colorIds = new HashSet<string>(req.Get("LC").Split(',', StringSplitOptions.RemoveEmptyEntries));
			Garage garage = player.garage;
			JObject fields = new JObject { ["ItemType"] = "" };
			switch (req.GetInt("O"))
			{
				case 0: // Reset
					garage.parts.ForEach(p => p.inCauldron = 0);
					garage.colors.ForEach(c => c.inCauldron = 0);
					break;
				case 1: // AddItems
					garage.parts.ForEach(p => p.inCauldron = partIds.Contains(p.id) ? 1 : 0);
					garage.colors.ForEach(c => c.inCauldron = colorIds.Contains(c.id) ? 1 : 0);
					break;
				case 2: // SetTarget
					garage.targetItemId = partIds.Count > 0 ? partIds.First() : colorIds.Count > 0 ? colorIds.First() : "";
					garage.targetItemType = partIds.Count > 0 ? "Part" : colorIds.Count > 0 ? "Color" : "";
					break;
				case 3: // Activate: the items melt into magic that levels the target up
					KartPartStats targetPart = garage.targetItemType == "Part" ? garage.parts.Find(p => p.id == garage.targetItemId) : null;
					KartColor targetColor = garage.targetItemType == "Color" ? garage.colors.Find(c => c.id == garage.targetItemId) : null;
					if (targetPart == null && targetColor == null)
					{
						return Reply("E08");
					}
					int level = LevelByMagic(player, garage.parts.FindAll(p => p != targetPart && partIds.Contains(p.id)),
						garage.colors.FindAll(c => c != targetColor && colorIds.Contains(c.id)),
						targetPart != null ? targetPart.rarity : targetColor.rarity, targetPart != null ? targetPart.level : player.info.level);
					if (targetPart != null)
					{
						targetPart.level = level;
					}
					garage.parts.RemoveAll(p => p != targetPart && partIds.Contains(p.id));
					garage.colors.RemoveAll(c => c != targetColor && colorIds.Contains(c.id));
					fields["ItemType"] = garage.targetItemType;
					if (targetPart != null)
					{
						fields["NewPart"] = JObject.FromObject(targetPart);
					}
					else
					{
						fields["NewColor"] = JObject.FromObject(targetColor);
					}
					break;
			}
			fields["MagicLeft"] = garage.magicLeft;
			return Reply(Ok, fields, true);
		}

		// The stars that open a world (0 the first): one star per level of the worlds before it.
		private static int WorldStars(int world)
		{
			return world * LevelsPerWorld;
		}

		private Answer UnlockWorld(Player player, Request req)
		{
			int world = req.GetInt("W");
			if (player.storyLevels.Sum(l => l.stars) < WorldStars(world - 1))
			{
				return Reply("E08");
			}
			if (world > 0 && !player.unlockedWorlds.Contains(world))
			{
				player.unlockedWorlds.Add(world);
			}
			return Reply(Ok, null, true);
		}

		private Answer TutorialSetValue(Player player, Request req)
		{
			string key = req.Get("K");
			TutorialItem item = player.tutorialChecklist.Find(t => t.key == key) ?? player.unlockUI.Find(t => t.key == key);
			if (item == null)
			{
				item = new TutorialItem { key = key };
				player.tutorialChecklist.Add(item);
			}
			item.state = req.GetInt("C");
			return Reply(Ok, null, true);
		}

		private Answer ListAvailableProducts(Player player)
		{
			return Reply(Ok, new JObject { ["Products"] = Products(), ["ChestsShop"] = ChestsShop() });
		}
	}
}
