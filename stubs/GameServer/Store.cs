// Stand-in for the game server's database: what earlier requests stored, kept in memory and in an optional JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace GameServer
{
	// Field names follow the game's classes (PlayerInfo, Pocket, KartPartStats, ...) so they serialise as the game reads them.
	internal class Store
	{
		public int nextPlayerId = 1;
		public int nextTrackId = 1;
		public int nextRaceId = 1;
		public List<Player> players = new List<Player>();
		public List<Track> tracks = new List<Track>();
		public List<RaceEntry> results = new List<RaceEntry>();
		public List<TrackRating> ratings = new List<TrackRating>();
		public Content content = new Content();

		public static Store Load(string file)
		{
			if (!string.IsNullOrEmpty(file) && File.Exists(file))
			{
				Store store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(file),
					new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
				if (store != null)
				{
					return store;
				}
			}
			return new Store();
		}

		public void Save(string file)
		{
			if (string.IsNullOrEmpty(file))
			{
				return;
			}
			string dir = Path.GetDirectoryName(Path.GetFullPath(file));
			Directory.CreateDirectory(dir);
			string temp = file + ".tmp";
			File.WriteAllText(temp, JsonConvert.SerializeObject(this, Formatting.Indented));
			File.Move(temp, file, true);
		}

		public Player FindPlayer(string id, string passcode)
		{
			if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(passcode))
			{
				return null;
			}
			return players.Find(p => p.id == id && p.passcode == passcode);
		}

		public Track FindTrack(int id)
		{
			return tracks.Find(t => t.id == id);
		}
	}

	internal class Player
	{
		public string id;
		public string passcode;
		public string createKey;
		public PlayerInfo info = new PlayerInfo();
		public Pocket pocket = new Pocket();
		public List<Newtonsoft.Json.Linq.JObject> trophies = new List<Newtonsoft.Json.Linq.JObject>();
		public Garage garage = new Garage();
		public Lives storyLives = new Lives();
		public List<StoryLevel> storyLevels = new List<StoryLevel>();
		public List<int> unlockedWorlds = new List<int>();
		public Lives cupLives = new Lives();
		public int seasonPoints;
		public List<int> collectedCups = new List<int>();
		public List<int> collectedSeasons = new List<int>();
		public List<TutorialItem> tutorialChecklist = new List<TutorialItem>();
		public List<TutorialItem> unlockUI = new List<TutorialItem>();
		public PlayerChests chests = new PlayerChests();
	}

	internal class PlayerInfo
	{
		public int gameImage;
		public int gameColor;
		public int xp;
		public int level;
		public int league;
		public string token = "";
		public string fbId = "";
		public string gameName = "";
	}

	internal class Pocket
	{
		public int tokens;
		public int tickets;
	}

	internal class Garage
	{
		public List<KartPartStats> parts = new List<KartPartStats>();
		public List<KartColor> colors = new List<KartColor>();
		public List<KartCar> cars = new List<KartCar>();
		public string targetItemId = "";
		public string targetItemType = "";
		public string selCarId = "";
		public int magicLeft;
	}

	internal class KartCar
	{
		public string id = "0";
		public string cockpit = "0";
		public string front = "0";
		public string rear = "0";
		public string frontwheel = "0";
		public string rearwheel = "0";
		public string spoiler = "0";
		public string color = "0";
	}

	// A lives counter that refills one life per regen period while under the maximum (StoryMode/Season.RefreshTimers).
	internal class Lives
	{
		public int count;
		public long regenStart;

		public void Refresh(int max, int regenSeconds, long now)
		{
			if (count >= max || regenSeconds <= 0)
			{
				regenStart = now;
				return;
			}
			long gained = (now - regenStart) / regenSeconds;
			if (gained > 0)
			{
				count = (int)Math.Min(max, count + gained);
				regenStart = count >= max ? now : regenStart + gained * regenSeconds;
			}
		}

		public void Consume(int max, int regenSeconds, long now)
		{
			Refresh(max, regenSeconds, now);
			if (count >= max)
			{
				count = max - 1;
				regenStart = now;
			}
			else if (count > 0)
			{
				count--;
			}
		}

		public double RegenSeconds(int max, long now)
		{
			return count >= max ? 0 : now - regenStart;
		}
	}

	internal class StoryLevel
	{
		public int trackId;
		public int stars;
		public int index;
	}

	internal class TutorialItem
	{
		public string key = "";
		public int state;
		public int minLevel;
	}

	internal class Track
	{
		public int id;
		public string name = "";
		public int skin;
		public int laps;
		public int status;
		public string authorId = "";
		public string data = "";
		public byte[] screenshot;
		public long updatedAt;
		public int plays;
	}

	internal class RaceEntry
	{
		public string raceId;
		public string playerId;
		public int trackId;
		public int cupId;
		public int place;
		public int raceTime;
		public string kart = "";
		public string record = "";
		public int frameCount;
	}

	internal class TrackRating
	{
		public string playerId;
		public int trackId;
		public int stars;
	}
}
