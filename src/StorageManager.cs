using System;
using System.Collections.Generic;
using Common.Cryptography;
using UnityEngine;

/// <summary>
/// The tracks kept on the device, in PlayerPrefs: the player's own tracks (the list under
/// "PlayerTracks"; the contents, screenshot and ghosts of each under their own key with the track
/// id), the marker of the server track being loaded (to report a crash while loading it), and the
/// server tracks met in this run. Track contents travel as JsonUtility JSON of TrackContents,
/// compressed as Base64 of its gzip; ghost karts the same with KartStatsGhost; ghost records as
/// Base64 of the recorder's own bytes. A JSON string (starting with '{') is read as it is.
/// </summary>
internal static class StorageManager
{
	private const string PLAYER_TRACKS_KEY = "PlayerTracks";
	private const string LAST_LOCAL_ID_KEY = "LastLocalTrackId";
	private const string LOADED_TRACK_KEY = "LoadedTrack";
	private const string CONTENTS_KEY = "TrackContents_";
	private const string SCREENSHOT_KEY = "TrackScreenshot_";
	private const string GHOSTS_KEY = "TrackGhosts_";
	private const string TUTORIAL_TRACK_RESOURCE = "Data/TutorialTrack";
	private const int COMPRESSION_LEVEL = 3;

	/// <summary>The last track whose data came from the server.</summary>
	internal static MsgReturnGetTrackData lastLoadedTrack;

	/// <summary>Tracks listed by the server in this run, by id.</summary>
	internal static Dictionary<int, TrackEntity> serverTracks = new Dictionary<int, TrackEntity>();

	private static PlayerTracks m_playerTracks;
	private static TrackEntity m_tutorialTrack;

	[Serializable]
	private class GhostRecordList
	{
		public List<GhostRecord> records = new List<GhostRecord>();
	}

	// The player's tracks, read from PlayerPrefs the first time they are needed.
	private static PlayerTracks StoredTracks
	{
		get
		{
			if (m_playerTracks == null)
			{
				m_playerTracks = ReadJson<PlayerTracks>(PlayerPrefs.GetString(PLAYER_TRACKS_KEY, string.Empty));
				if (m_playerTracks == null)
				{
					m_playerTracks = new PlayerTracks();
				}
				if (m_playerTracks.tracks == null)
				{
					m_playerTracks.tracks = new List<TrackEntity>();
				}
			}
			return m_playerTracks;
		}
	}

	private static List<TrackEntity> PlayerTrackList { get { return StoredTracks.tracks; } }

	//--------------------------------------------
	// Player tracks
	//--------------------------------------------

	internal static void SavePlayerTracks()
	{
		PlayerPrefs.SetString(PLAYER_TRACKS_KEY, JsonUtility.ToJson(StoredTracks));
		PlayerPrefs.Save();
	}

	internal static TrackEntity AddNewTrack()
	{
		TrackEntity track = TrackEntity.NewTrack();
		PlayerTrackList.Add(track);
		SavePlayerTracks();
		SaveTrackContentsToPlayerPrefs(track.id);
		return track;
	}

	/// <summary>
	/// The player's tracks with that status (0 private, 1 published), in the order they were made.
	/// </summary>
	internal static List<TrackEntity> FindTracksByStatus(int status)
	{
		return PlayerTrackList.FindAll(t => t.status == status);
	}

	internal static void DeleteTrack(int id)
	{
		PlayerTrackList.RemoveAll(t => t.id == id);
		ClearKey(CONTENTS_KEY + id);
		ClearKey(SCREENSHOT_KEY + id);
		ClearKey(GHOSTS_KEY + id);
		SavePlayerTracks();
	}

	/// <summary>
	/// A new id for a track that is only on the device: below 0 and below every id used before.
	/// </summary>
	internal static int GenerateLocalTrackId()
	{
		int id = Mathf.Min(PlayerPrefs.GetInt(LAST_LOCAL_ID_KEY, 0), 0) - 1;
		foreach (TrackEntity track in PlayerTrackList)
		{
			if (track.id <= id)
			{
				id = track.id - 1;
			}
		}
		PlayerPrefs.SetInt(LAST_LOCAL_ID_KEY, id);
		return id;
	}

	/// <summary>
	/// The server took the track: it keeps its place among the player's tracks under the id the
	/// server gave it, with its contents, screenshot and ghosts.
	/// </summary>
	internal static void PublishTrack(int localId, int serverId)
	{
		TrackEntity track = PlayerTrackList.Find(t => t.id == localId);
		if (track == null)
		{
			return;
		}
		MoveKey(CONTENTS_KEY, localId, serverId);
		MoveKey(SCREENSHOT_KEY, localId, serverId);
		MoveKey(GHOSTS_KEY, localId, serverId);
		track.id = serverId;
		track.status = (int)TrackStatus.Published;
		SavePlayerTracks();
	}

	/// <summary>
	/// The first race's track, shipped with the game (its contents string in Resources).
	/// </summary>
	internal static TrackEntity GetTutorialTrack()
	{
		if (m_tutorialTrack == null)
		{
			m_tutorialTrack = new TrackEntity
			{
				id = 0,
				name = "Tutorial",
				author = string.Empty,
				updated = string.Empty,
				laps = 1,
				status = (int)TrackStatus.Story
			};
		}
		if (m_tutorialTrack.contents == null)
		{
			TextAsset asset = Resources.Load<TextAsset>(TUTORIAL_TRACK_RESOURCE);
			TrackContents contents = asset != null ? ParseContents(asset.text) : null;
			if (contents == null)
			{
				Debug.LogError("Tutorial track not found at Resources/" + TUTORIAL_TRACK_RESOURCE);
				contents = new TrackContents();
			}
			m_tutorialTrack.contents = contents;
		}
		return m_tutorialTrack;
	}

	//--------------------------------------------
	// Track contents
	//--------------------------------------------

	/// <summary>
	/// The contents of a known track as text: JSON, or compressed (Base64 of its gzip).
	/// Contents not read yet are taken from PlayerPrefs. Empty when there is nothing.
	/// </summary>
	internal static string GetTrackContentsStr(int id, bool compress)
	{
		TrackEntity track = FindTrack(id);
		if (track == null)
		{
			return string.Empty;
		}
		if (track.contents == null)
		{
			track.contents = LoadTrackContentsFromPlayerPrefs(id);
		}
		if (track.contents == null)
		{
			return string.Empty;
		}
		string json = JsonUtility.ToJson(track.contents);
		return compress ? Convert.ToBase64String(AES.Zip(json, COMPRESSION_LEVEL)) : json;
	}

	internal static bool SaveTrackContentsToPlayerPrefs(int id)
	{
		TrackEntity track = FindTrack(id);
		if (track == null || track.contents == null)
		{
			return false;
		}
		PlayerPrefs.SetString(CONTENTS_KEY + id, GetTrackContentsStr(id, true));
		PlayerPrefs.Save();
		return true;
	}

	internal static TrackContents LoadTrackContentsFromPlayerPrefs(int id)
	{
		return ParseContents(PlayerPrefs.GetString(CONTENTS_KEY + id, string.Empty));
	}

	/// <summary>
	/// Reads contents sent by the server into the track with that id (a server track unless only
	/// the player's own is known; a track not met yet is added to the server tracks).
	/// </summary>
	internal static bool LoadTrackContentsFromStr(int id, string data)
	{
		TrackContents contents = ParseContents(data);
		if (contents == null)
		{
			return false;
		}
		TrackEntity track;
		if (!serverTracks.TryGetValue(id, out track))
		{
			track = FindTrack(id);
		}
		if (track == null)
		{
			track = new TrackEntity { id = id, name = string.Empty, author = string.Empty, updated = string.Empty };
			serverTracks.Add(id, track);
		}
		track.contents = contents;
		return true;
	}

	internal static bool IsContentAlreadyLoaded(int id)
	{
		TrackEntity track;
		return serverTracks.TryGetValue(id, out track) && track != null && track.contents != null;
	}

	//--------------------------------------------
	// Loaded track marker
	//--------------------------------------------

	/// <summary>
	/// Marks the last server track as being loaded, until ClearLoadedTrack; still marked at the next
	/// start means the game stopped while loading it.
	/// </summary>
	internal static void SaveLoadedTrack()
	{
		if (lastLoadedTrack == null)
		{
			return;
		}
		PlayerPrefs.SetString(LOADED_TRACK_KEY, JsonUtility.ToJson(lastLoadedTrack));
		PlayerPrefs.Save();
	}

	internal static MsgReturnGetTrackData GetLoadedTrack()
	{
		return ReadJson<MsgReturnGetTrackData>(PlayerPrefs.GetString(LOADED_TRACK_KEY, string.Empty));
	}

	internal static void ClearLoadedTrack()
	{
		ClearKey(LOADED_TRACK_KEY);
		PlayerPrefs.Save();
	}

	//--------------------------------------------
	// Screenshots
	//--------------------------------------------

	internal static void SaveTrackScreenshotToPlayerPrefs(int id)
	{
		TrackEntity track = FindTrack(id);
		if (track == null || !track.screenshot)
		{
			return;
		}
		PlayerPrefs.SetString(SCREENSHOT_KEY + id, Convert.ToBase64String(track.screenshot.bytes));
		PlayerPrefs.Save();
	}

	internal static void LoadTrackScreenshotFromPlayerPrefs(int id)
	{
		string data = PlayerPrefs.GetString(SCREENSHOT_KEY + id, string.Empty);
		if (data.Length == 0)
		{
			return;
		}
		byte[] bytes;
		try
		{
			bytes = Convert.FromBase64String(data);
		}
		catch (FormatException)
		{
			Debug.LogError("Bad screenshot stored for track " + id);
			return;
		}
		foreach (TrackEntity track in KnownTracks(id))
		{
			track.screenshot = new TrackScreenshot { bytes = bytes };
		}
	}

	//--------------------------------------------
	// Ghosts
	//--------------------------------------------

	internal static void SaveTrackGhostsToPlayerPrefs(int id)
	{
		TrackEntity track = FindTrack(id);
		if (track == null)
		{
			return;
		}
		GhostRecordList list = new GhostRecordList();
		list.records.AddRange(track.ghosts.ghostRecords);
		PlayerPrefs.SetString(GHOSTS_KEY + id, JsonUtility.ToJson(list));
		PlayerPrefs.Save();
	}

	internal static bool LoadTrackGhostsFromPlayerPrefs(int id)
	{
		GhostRecordList list = ReadJson<GhostRecordList>(PlayerPrefs.GetString(GHOSTS_KEY + id, string.Empty));
		List<TrackEntity> tracks = KnownTracks(id);
		if (list == null || tracks.Count == 0)
		{
			return false;
		}
		foreach (TrackEntity track in tracks)
		{
			TrackGhostRecords ghosts = new TrackGhostRecords();
			if (list.records != null)
			{
				foreach (GhostRecord record in list.records)
				{
					ghosts.AddGhostRecord(record.id, record.record, record.frameCount, record.kart, record.playerInfo, true);
				}
			}
			track.ghosts = ghosts;
		}
		return true;
	}

	internal static void ResetTrackGhosts(int id)
	{
		ClearKey(GHOSTS_KEY + id);
	}

	/// <summary>
	/// Gives the track the ghosts of the race results the server sent (those that have one),
	/// after dropping the ones it had when clearPrevious is set.
	/// </summary>
	internal static void SetTrackGhostsStr(int id, List<RaceResults> results, bool clearPrevious)
	{
		TrackEntity track;
		if (!serverTracks.TryGetValue(id, out track))
		{
			track = FindTrack(id);
		}
		if (track == null)
		{
			return;
		}
		TrackGhostRecords ghosts = clearPrevious ? new TrackGhostRecords() : track.ghosts;
		if (results != null)
		{
			foreach (RaceResults result in results)
			{
				GhostRecord record = result.GhostRecord;
				if (record == null || string.IsNullOrEmpty(record.record))
				{
					continue;
				}
				PlayerInfo info = result.PlayerInfo != null ? result.PlayerInfo : record.playerInfo;
				ghosts.AddGhostRecord(record.id, record.record, record.frameCount, record.kart, info, true);
			}
		}
		track.ghosts = ghosts;
	}

	internal static string GetGhostRecordStr(KartStateRecorder record)
	{
		return Convert.ToBase64String(record.ToByteArray());
	}

	internal static bool GetGhostRecordFromStr(string id, string data, out KartStateRecorder recorder)
	{
		recorder = null;
		if (string.IsNullOrEmpty(data))
		{
			return false;
		}
		byte[] bytes;
		try
		{
			bytes = Convert.FromBase64String(data);
		}
		catch (FormatException)
		{
			return false;
		}
		KartStateRecorder read = new KartStateRecorder(id);
		if (!read.FromByteArray(bytes))
		{
			return false;
		}
		recorder = read;
		return true;
	}

	internal static string GetGhostKartStr(KartStatsGhost kart, bool compress)
	{
		string json = JsonUtility.ToJson(kart);
		return compress ? Convert.ToBase64String(AES.Zip(json, COMPRESSION_LEVEL)) : json;
	}

	internal static bool GetGhostKartFromStr(string data, bool compressed, out KartStatsGhost kart)
	{
		kart = ReadJson<KartStatsGhost>(Uncompress(data, compressed));
		return kart != null;
	}

	//--------------------------------------------
	// Helpers
	//--------------------------------------------

	/// <summary>
	/// The track with that id: the player's own first, then the server's, then the others known.
	/// </summary>
	private static TrackEntity FindTrack(int id)
	{
		List<TrackEntity> tracks = KnownTracks(id);
		return tracks.Count > 0 ? tracks[0] : null;
	}

	/// <summary>
	/// Every object known to stand for the track with that id: the player's one, the server's one,
	/// the tutorial track, the selected track, the one of the game mode being set up and the one on
	/// the road. The same track may be held as more than one object.
	/// </summary>
	private static List<TrackEntity> KnownTracks(int id)
	{
		List<TrackEntity> tracks = new List<TrackEntity>();
		TrackEntity server;
		serverTracks.TryGetValue(id, out server);
		TrackEntity[] candidates =
		{
			PlayerTrackList.Find(t => t.id == id),
			server,
			m_tutorialTrack,
			ManagerTrack.m_lastSelectedTrack,
			GameModeLoader.GameModeSetting != null ? GameModeLoader.GameModeSetting.track : null,
			TrackBehaviour.instance != null ? TrackBehaviour.instance.entity : null
		};
		foreach (TrackEntity track in candidates)
		{
			if (track != null && track.id == id && !tracks.Contains(track))
			{
				tracks.Add(track);
			}
		}
		return tracks;
	}

	private static TrackContents ParseContents(string data)
	{
		TrackContents contents = ReadJson<TrackContents>(Uncompress(data, true));
		if (contents != null && contents.segments == null)
		{
			contents.segments = new List<TrackSegment>();
		}
		if (contents != null && contents.objects == null)
		{
			contents.objects = new List<ObjectEntity>();
		}
		return contents;
	}

	/// <summary>
	/// The JSON inside a stored string: as it is when it already is JSON, else unzipped from Base64.
	/// Null when it cannot be read.
	/// </summary>
	private static string Uncompress(string data, bool compressed)
	{
		if (string.IsNullOrEmpty(data))
		{
			return null;
		}
		data = data.Trim();
		if (!compressed || data.StartsWith("{", StringComparison.Ordinal))
		{
			return data;
		}
		try
		{
			return AES.Unzip(Convert.FromBase64String(data));
		}
		catch (Exception e)
		{
			Debug.LogError("StorageManager: unreadable data: " + e.Message);
			return null;
		}
	}

	private static T ReadJson<T>(string json) where T : class
	{
		if (string.IsNullOrEmpty(json))
		{
			return null;
		}
		try
		{
			return JsonUtility.FromJson<T>(json);
		}
		catch (ArgumentException e)
		{
			Debug.LogError("StorageManager: bad JSON for " + typeof(T).Name + ": " + e.Message);
			return null;
		}
	}

	private static void MoveKey(string prefix, int fromId, int toId)
	{
		string value = PlayerPrefs.GetString(prefix + fromId, string.Empty);
		if (value.Length > 0)
		{
			PlayerPrefs.SetString(prefix + toId, value);
		}
		ClearKey(prefix + fromId);
	}

	// PlayerPrefs keeps the key; an empty string stands for nothing stored.
	private static void ClearKey(string key)
	{
		if (PlayerPrefs.HasKey(key))
		{
			PlayerPrefs.SetString(key, string.Empty);
		}
	}
}
