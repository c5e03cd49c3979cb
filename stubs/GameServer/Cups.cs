// Stand-in for the game server's cups season: the content's season, cups and leagues, the players' places in the
// cups, the rewards (trophies, chests) of ended cups and seasons, and league ups.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public sealed partial class Server
	{
		// A cup's stored tracks, in its order; a cup with none is not listed.
		private List<Track> CupTracks(ContentCup cup)
		{
			return cup.tracks.Select(m_store.FindTrack).Where(t => t != null).ToList();
		}

		private IEnumerable<ContentCup> ListedCups()
		{
			return m_store.content.season.cups.Where(c => CupTracks(c).Count > 0);
		}

		// A cup's players, best first: more of its tracks raced, then less time over their best results on them.
		private List<string> CupStandings(ContentCup cup)
		{
			return cup.tracks.SelectMany(t => BestResults(t, cup.id)).GroupBy(r => r.playerId)
				.OrderByDescending(g => g.Count()).ThenBy(g => g.Sum(r => r.raceTime))
				.Select(g => g.Key).ToList();
		}

		private JObject SeasonData(Player player, long now)
		{
			ContentSeason season = m_store.content.season;
			JArray cups = new JArray();
			JArray cupRewards = new JArray();
			foreach (ContentCup cup in ListedCups())
			{
				int tracks = CupTracks(cup).Count;
				cups.Add(JObject.FromObject(new Cup { id = cup.id, tracks = tracks, name = cup.name, type = cup.type, theme = cup.theme, diff = cup.diff, endsOn = (int)Math.Max(0, cup.endsAt - now) }));
				cupRewards.Add(JObject.FromObject(new CupRewards { type = cup.type, tracks = tracks, ranks = cup.ranks }));
			}
			return new JObject
			{
				["id"] = season.id.ToString(),
				["name"] = season.name,
				["count"] = season.id,
				["endsOn"] = Math.Max(0, season.endsAt - now),
				["curPoints"] = player.seasonPoints,
				["allPoints"] = player.seasonPoints,
				["xpPlus"] = season.leagues[player.info.league].xpPlus,
				["livesRegenSeconds"] = player.cupLives.RegenSeconds(CupLivesMax, now),
				["livesCount"] = player.cupLives.count,
				["cups"] = cups,
				["leagues"] = JArray.FromObject(season.leagues),
				["cupRewards"] = cupRewards,
				["endedCups"] = JArray.FromObject(EndedCups(player, now)),
				["endedSeasons"] = JArray.FromObject(EndedSeasons(player, now))
			};
		}

		// The championships list: the tracks of the open cups, each with the player's place and best time in its cup.
		private Answer ListCupTracks(Player player)
		{
			long now = Now();
			JArray list = new JArray();
			JArray cupResults = new JArray();
			foreach (ContentCup cup in ListedCups().Where(c => c.endsAt > now))
			{
				foreach (Track track in CupTracks(cup))
				{
					List<RaceEntry> best = BestResults(track.id, cup.id);
					RaceEntry mine = best.Find(r => r.playerId == player.id);
					JObject entity = TrackEntity(track, player, now);
					entity["cupId"] = cup.id;
					entity["cupPlayers"] = best.Count;
					entity["cupPlace"] = best.IndexOf(mine) + 1;
					entity["cupBestTime"] = mine != null ? mine.raceTime : 0;
					list.Add(entity);
				}
				List<string> standings = CupStandings(cup);
				cupResults.Add(new JObject { ["id"] = cup.id, ["players"] = standings.Count, ["place"] = standings.IndexOf(player.id) + 1 });
			}
			return Listed(list, cupResults);
		}

		// The ended cups the player raced in and has not collected, with the rewards of the player's place: the cup's
		// trophy and the rank's instant chests are handed once, as the cup is first listed ended.
		private List<EndedCup> EndedCups(Player player, long now)
		{
			List<EndedCup> ended = new List<EndedCup>();
			foreach (ContentCup cup in ListedCups().Where(c => c.endsAt <= now && !player.collectedCups.Contains(c.id)))
			{
				List<string> standings = CupStandings(cup);
				int place = standings.IndexOf(player.id) + 1;
				CupRewards.Rank rank = cup.ranks.Find(r => r.IsInRange(place));
				if (rank != null)
				{
					string trophy = "CUP" + cup.id;
					List<string> chests = Enumerable.Range(0, rank.chestCount).Select(i => trophy + "-" + i).ToList();
					if (HandTrophy(player, new TrophyRoom.Trophy { id = trophy, context = "CUP", name = cup.name, place = place, total = standings.Count, points = rank.seasonPoints, cupType = cup.type, cupTheme = cup.theme, cupDiff = cup.diff }))
					{
						chests.ForEach(id => GiveInstantChest(player, rank.chestType, "*", m_store.content.chestParts).id = id);
					}
					EndedCup.Rewards rewards = new EndedCup.Rewards { place = place, total = standings.Count, seasonPoints = rank.seasonPoints, tokens = rank.tokens, instantChests = chests, trophies = new List<string> { trophy } };
					ended.Add(new EndedCup { id = cup.id, name = cup.name, type = cup.type, theme = cup.theme, diff = cup.diff, rewards = rewards });
				}
			}
			return ended;
		}

		// The season once ended, for a player who earned points in it and has not collected it: its league's tokens and
		// its flag trophy.
		private List<EndedSeason> EndedSeasons(Player player, long now)
		{
			ContentSeason season = m_store.content.season;
			List<EndedSeason> ended = new List<EndedSeason>();
			if (season.endsAt <= now && player.seasonPoints > 0 && !player.collectedSeasons.Contains(season.id))
			{
				List<Player> ranked = m_store.players.Where(p => p.seasonPoints > 0).OrderByDescending(p => p.seasonPoints).ToList();
				EndedSeason.Rewards rewards = new EndedSeason.Rewards { place = ranked.IndexOf(player) + 1, total = ranked.Count, league = player.info.league, tokens = season.leagues[player.info.league].tokens };
				rewards.trophies.Add("SEASON" + season.id);
				HandTrophy(player, new TrophyRoom.Trophy { id = rewards.trophies[0], context = "SEASON", name = season.name, place = rewards.place, total = rewards.total, points = player.seasonPoints, league = rewards.league,
					metalDark = season.metalDark, metalMedium = season.metalMedium, metalLight = season.metalLight, fabricDark = season.fabricDark, fabricMedium = season.fabricMedium, fabricLight = season.fabricLight });
				ended.Add(new EndedSeason { id = season.id, count = season.id, name = season.name, rewards = rewards });
			}
			return ended;
		}

		// The rewards of an ended cup, collected once: its season points and tokens.
		private Answer EndedCupDone(Player player, Request req)
		{
			EndedCup cup = EndedCups(player, Now()).Find(c => c.id.ToString() == req.Get("E"));
			if (cup == null)
			{
				return Reply("E08");
			}
			player.collectedCups.Add(cup.id);
			player.seasonPoints += cup.rewards.seasonPoints;
			player.pocket.tokens += cup.rewards.tokens;
			return Reply(Ok, null, true);
		}

		private Answer EndedSeasonDone(Player player, Request req)
		{
			EndedSeason season = EndedSeasons(player, Now()).Find(s => s.id.ToString() == req.Get("E"));
			if (season == null)
			{
				return Reply("E08");
			}
			player.collectedSeasons.Add(season.id);
			player.pocket.tokens += season.rewards.tokens;
			return Reply(Ok, null, true);
		}

		// Up one league once the season points reach the next league's minPoints, with its tokens and instant chests.
		private Answer LeagueUp(Player player)
		{
			List<Season.League> leagues = m_store.content.season.leagues;
			int next = player.info.league + 1;
			if (next >= leagues.Count || player.seasonPoints < leagues[next].minPoints)
			{
				return Reply("E10");
			}
			player.info.league = next;
			player.pocket.tokens += leagues[next].tokens;
			JArray chests = new JArray();
			for (int i = 0; i < leagues[next].chestCount; i++)
			{
				chests.Add(GiveInstantChest(player, leagues[next].chestType, "*", m_store.content.chestParts).ToJson());
			}
			JObject rewards = new JObject { ["league"] = next, ["xpPlus"] = leagues[next].xpPlus, ["tokens"] = leagues[next].tokens, ["instantChests"] = chests };
			return Reply(Ok, new JObject { ["LeagueRewards"] = rewards }, true);
		}
	}

	// The season of the content: when it ends (Unix seconds), its cups, and its leagues by the points that reach them.
	internal class ContentSeason
	{
		public int id = 1;
		public string name = "Season 1";
		public long endsAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 30 * 24 * 3600;
		// The colours of its flag, the trophy of its end (HTML colours, dark to light): metal and fabric.
		public string metalDark = "#7A5A12", metalMedium = "#C9A032", metalLight = "#F5DC82";
		public string fabricDark = "#1B2F7A", fabricMedium = "#3454C9", fabricLight = "#8CA5F5";
		public List<ContentCup> cups = new List<ContentCup> { new ContentCup() };
		public List<Season.League> leagues = new List<Season.League>
		{
			new Season.League { minPoints = 0, xpPlus = 0, tokens = 0, thematic = 0, chestType = "", chestCount = 0 },
			new Season.League { minPoints = 100, xpPlus = 0, tokens = 10, thematic = 0, chestType = "T1", chestCount = 1 },
			new Season.League { minPoints = 300, xpPlus = 0, tokens = 20, thematic = 0, chestType = "T1", chestCount = 1 }
		};
	}

	// A cup: its stored tracks, when it ends (Unix seconds), and its rewards by place; type (DAILY, WEEKLY, INSTANT),
	// theme (Coat.Fabric) and diff (Coat.Difficulty) as the game's Cup reads them.
	internal class ContentCup
	{
		public int id = 1;
		public string name = "Cup 1";
		public string type = "WEEKLY";
		public string theme = "MIX";
		public string diff = "Easy";
		public List<int> tracks = new List<int>();
		public long endsAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 7 * 24 * 3600;
		public List<CupRewards.Rank> ranks = new List<CupRewards.Rank>
		{
			new CupRewards.Rank { minPlace = 1, maxPlace = 1, seasonPoints = 100, tokens = 10, thematic = 0, chestType = "", chestCount = 0 },
			new CupRewards.Rank { minPlace = 2, maxPlace = 0, seasonPoints = 50, tokens = 5, thematic = 0, chestType = "", chestCount = 0 }
		};
	}
}
