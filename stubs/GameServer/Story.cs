// Stand-in for the game server's story mode: the stages and bosses of the content, the AI karts of a story race, and
// the player's trophy room.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public sealed partial class Server
	{
		private const int StoryOpponents = 3;
		private const int BossDifficulty = 100;

		// The story stages: the stored tracks the content names, in its order.
		private List<Track> StoryStages()
		{
			return m_store.content.storyStages.Select(m_store.FindTrack).Where(t => t != null).ToList();
		}

		private Answer ListStoryStages(Player player)
		{
			long now = Now();
			JArray list = new JArray();
			foreach (Track track in StoryStages())
			{
				JObject entity = TrackEntity(track, player, now);
				entity["status"] = 2; // TrackStatus.Story
				list.Add(entity);
			}
			return Listed(list, new JArray());
		}

		// One page holding every track listed.
		private static Answer Listed(JArray tracks, JArray cupResults)
		{
			return Reply(Ok, new JObject { ["tracks"] = tracks, ["page"] = 1, ["count"] = tracks.Count, ["total"] = tracks.Count, ["cupResults"] = cupResults });
		}

		// A story race's AI karts: on the last stage of a world its boss first, then the karts of other players' best
		// results on the track, driving harder the further the stage is along the story.
		private JArray StoryRaceOpponents(Player player, int trackId)
		{
			List<Track> stages = StoryStages();
			int stage = stages.FindIndex(t => t.id == trackId);
			JArray results = new JArray();
			string boss = WorldBoss(stage);
			if (!string.IsNullOrEmpty(boss))
			{
				// The boss drives a new player's kart; its race time 0 keeps it first once the game sorts the results
				// by time, and the boss fight takes its first AI kart as the boss.
				JObject kart = new JObject { ["parts"] = JArray.FromObject(StarterParts.Select(StarterPart)) };
				results.Add(AiResult(new PlayerInfo { gameName = boss }, 0, BossDifficulty, kart.ToString(Formatting.None)));
			}
			int difficulty = 100 * (stage + 1) / (stages.Count + 1);
			foreach (RaceEntry entry in BestResults(trackId, 0).Where(r => r.playerId != player.id).Take(StoryOpponents))
			{
				Player racer = m_store.players.Find(p => p.id == entry.playerId);
				results.Add(AiResult(racer.info, entry.raceTime, difficulty, entry.kart));
			}
			return results;
		}

		// The boss of a world's last stage (its boss level), or null on another stage.
		private string WorldBoss(int stage)
		{
			return stage % LevelsPerWorld == LevelsPerWorld - 1 ? m_store.content.worldBosses.ElementAtOrDefault(stage / LevelsPerWorld) : null;
		}

		// A trophy (a world's boss beaten, an ended cup or season) put once into the player's trophy room, by its id;
		// true when it is new.
		private static bool HandTrophy(Player player, TrophyRoom.Trophy trophy)
		{
			if (player.trophies.Exists(t => (string)t["id"] == trophy.id))
			{
				return false;
			}
			player.trophies.Add(JObject.FromObject(trophy));
			return true;
		}

		private static JObject AiResult(PlayerInfo info, int raceTime, int difficulty, string kart)
		{
			return new JObject { ["PlayerInfo"] = JObject.FromObject(info), ["RaceTime"] = raceTime, ["AIData"] = new JObject { ["diff"] = difficulty, ["kart"] = kart } };
		}

		// A part of a new player's kart: level 1, normal, of the first kart, with even stats.
		private static KartPartStats StarterPart(string part)
		{
			return new KartPartStats { id = "CarAdventure_Normal_" + part, car = "CarAdventure", part = part, rarity = "Normal", level = 1, speed = 100, acceleration = 100, handling = 100, drifting = 100, boost = 100, offroad = 100, weight = 100, specialType = "" };
		}
	}
}
