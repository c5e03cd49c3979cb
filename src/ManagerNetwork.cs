/*
 * Acts as a single client-side gateway between the game and a remote player-profile service. It
 * runs a small startup state machine, loads or creates the player account, and wraps each server
 * call with the stored login id and passcode. At startup it waits in WAIT_MASTER_SERVER_ADDRESS
 * until a server base URL is known. CHECK_PLAYER_PROFILE then loads the local save and either
 * fetches player data or first registers a new player. GetPlayerData merges the response into the
 * shared PlayerProfile.gameData and publishes the outcome through static flags. Every request
 * wrapper first checks for OFFLINE state, then forwards to m_clientPlayerProfile and relays its
 * success or error callback, updating local caches on the way where needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ManagerNetwork : MonoBehaviour
{
	/// <summary>
	/// Set by the first Awake; any later copy destroys its GameObject, so this keeps pointing at
	/// the surviving component.
	/// </summary>
	public static ManagerNetwork instance;

	public bool m_debugLog = true;

	/// <summary>
	/// Performs the actual requests; every wrapper below reads the id and passcode from
	/// PlayerProfile.gameData.login, so a login must be in place before they are called.
	/// </summary>
	public ClientPlayerProfile m_clientPlayerProfile;

	private const float m_requestTime = 0.5f;

	private float m_requestTimer;

	/// <summary>
	/// Written only by EnterNetworkState and Reset; Update and every request wrapper branch on it.
	/// </summary>
	private NetworkManagerState m_currState;

	public string m_debugPlayerId;

	public string m_debugPlayerPasscode;

	/// <summary>
	/// Cleared at the start of every GetPlayerData call and set true only when a load succeeds
	/// without a mandatory new version, so it reads false while a request is in flight.
	/// </summary>
	public static bool m_isPlayerDataLoaded;

	/// <summary>
	/// Set only when GetPlayerData fails with an error code other than the two that trigger account
	/// recreation.
	/// </summary>
	public static bool m_isPlayerDataError;

	public static bool m_refreshPlayerRankings = true;

	private const float m_reloadSaveGameMaxSeconds = 900f;

	public static SendResultData m_sendResultDataStack;

	private static PlayerProfileError m_pendingError;

	public NetworkManagerState GetState()
	{
		return this.m_currState;
	}

	private void Awake()
	{
		// Keeps the first instance alive across scene loads; any later one removes its whole
		// GameObject.
		if (ManagerNetwork.instance == null)
		{
			ManagerNetwork.instance = this;
			UnityEngine.Object.DontDestroyOnLoad(this);
		}
		else
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private void Start()
	{
		// The flag is static, so when player data is already loaded the startup state machine is
		// not started again.
		if (!ManagerNetwork.m_isPlayerDataLoaded)
		{
			this.EnterNetworkState(NetworkManagerState.WAIT_MASTER_SERVER_ADDRESS);
		}
	}

	private bool AppRestartOnPauseOrFocus()
	{
		return true;
	}

	private void AppRestartBegin()
	{
	}

	private void AppRestartEnd()
	{
	}

	private void OnApplicationPause(bool pause)
	{
		UnityEngine.Debug.Log("App pause: " + pause);
		// AppRestartOnPauseOrFocus returns true, so pausing runs AppRestartBegin and resuming runs
		// AppRestartEnd.
		if (this.AppRestartOnPauseOrFocus())
		{
			if (pause)
			{
				this.AppRestartBegin();
			}
			else
			{
				this.AppRestartEnd();
			}
		}
	}

	public void CancelRequest(Coroutine cr)
	{
		this.m_clientPlayerProfile.CancelRequest(cr);
	}

	/// <summary>
	/// saveGame writes the merged profile to disk after a successful load; light is passed to the
	/// request unchanged. Both status flags are reset first, so readers see neither loaded nor
	/// error until a callback fires.
	/// </summary>
	public void GetPlayerData(bool saveGame = false, bool light = false)
	{
		ManagerNetwork.m_isPlayerDataLoaded = false;
		ManagerNetwork.m_isPlayerDataError = false;
		this.m_clientPlayerProfile.GetPlayerData(PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, light, delegate(GameVars gameVars, PlayerInfo playerInfo, Pocket pocket, TrophyRoom trophyRoom, Garage garage, StoryMode storyMode, Season season, Tutorial tutorial, Slots slots, Products prices, ChestsShop chestsShop)
		{
			// Each section replaces the local copy only when the response carries it; a null
			// section keeps whatever gameData already held.
			if (gameVars != null)
			{
				PlayerProfile.gameData.gameVars = gameVars;
			}
			if (playerInfo != null)
			{
				PlayerProfile.gameData.info = playerInfo;
			}
			if (pocket != null)
			{
				PlayerProfile.gameData.pocket = pocket;
			}
			if (trophyRoom != null)
			{
				PlayerProfile.gameData.trophyRoom = trophyRoom;
			}
			if (garage != null)
			{
				PlayerProfile.gameData.garage = garage;
			}
			if (storyMode != null)
			{
				PlayerProfile.gameData.storyMode = storyMode;
			}
			if (season != null)
			{
				PlayerProfile.gameData.season = season;
			}
			if (tutorial != null)
			{
				PlayerProfile.gameData.tutorial = tutorial;
			}
			if (slots != null)
			{
				PlayerProfile.gameData.slots = slots;
			}
			if (prices != null)
			{
				PlayerProfile.gameData.products = prices;
			}
			if (chestsShop != null)
			{
				PlayerProfile.gameData.chestsShop = chestsShop;
			}
			// The following steps dereference garage, storyMode, slots, season and chestsShop, so
			// each must exist either from this response or from earlier data. A default KartColor
			// is inserted at index 0 of the colors list on every successful load.
			PlayerProfile.gameData.garage.LoadNewItems();
			PlayerProfile.gameData.garage.colors.Insert(0, new KartColor());
			// Stamps each story level with its list position, e.g. three levels get index 0, 1 and
			// 2, whatever the server sent.
			for (int i = 0; i < PlayerProfile.gameData.storyMode.levels.Count; i++)
			{
				PlayerProfile.gameData.storyMode.levels[i].index = i;
			}
			PlayerProfile.gameData.slots.RefreshTimers(0f);
			PlayerProfile.gameData.season.RefreshTimers(0f);
			PlayerProfile.gameData.chestsShop.RefreshTimers();
			if (saveGame)
			{
				PlayerProfile.SaveGame(true);
			}
			// A mandatory update leaves m_isPlayerDataLoaded false and parks the state machine in
			// DOWNLOAD_NEW_VERSION, whose entry does nothing further.
			if (PlayerProfile.gameData.gameVars.AskForDownloadNewVersion())
			{
				this.EnterNetworkState(NetworkManagerState.DOWNLOAD_NEW_VERSION);
				Debug.Log("--- New Version Download is Mandatory ---");
			}
			else
			{
				ManagerNetwork.m_isPlayerDataLoaded = true;
				this.EnterNetworkState(NetworkManagerState.NULL);
				Debug.Log("--- Player Profile Loaded ---");
			}
		}, delegate(string errorCode)
		{
			// For either of these two codes the local login is discarded: all PlayerPrefs are
			// wiped and a new account is registered with a token from CreateToken(32).
			if (errorCode.Contains("E06") || errorCode.Contains("E02"))
			{
				PlayerPrefs.DeleteAll();
				PlayerInfo playerInfo = new PlayerInfo(string.Empty, "_new_player_", 0, 0);
				this.m_clientPlayerProfile.CreateNewPlayer(g_Misc.CreateToken(32), playerInfo, delegate(string playerId, string playerPassCode, string playerToken)
				{
					// The token goes onto the existing gameData.info, which is also passed into
					// the new PlayerLogin; the reload then runs with saveGame false and SaveGame
					// is called directly after it.
					PlayerProfile.gameData.info.token = playerToken;
					PlayerProfile.gameData.login = new PlayerLogin(playerId, playerPassCode, PlayerProfile.gameData.info);
					this.GetPlayerData(false, false);
					PlayerProfile.SaveGame(true);
				}, delegate(string newErrorCode)
				{
					// A registration failure is only logged; both status flags stay false, as set
					// at the start of GetPlayerData.
					Debug.LogError("Create New Player Error!: " + newErrorCode);
				}, 3, string.Empty);
			}
			else
			{
				ManagerNetwork.m_isPlayerDataLoaded = false;
				ManagerNetwork.m_isPlayerDataError = true;
				Debug.LogError("Get Player Data Error! " + errorCode);
			}
		}, 3, string.Empty);
	}

	public void SaveTrack(TrackEntity track, SaveTrackOk callbackOk, PlayerProfileError callbackError)
	{
		// Unlike most wrappers below, this offline guard also reports "Offline" through
		// callbackError.
		if (this.m_currState == NetworkManagerState.OFFLINE)
		{
			Debug.LogError("SORRY, WE ARE OFFLINE!");
			callbackError("Offline");
			return;
		}
		this.m_clientPlayerProfile.SaveTrack(PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, track, delegate(int trackId)
		{
			Debug.Log("TRACK SAVED!");
			// A returned id different from the local one means the server gave the track a new id.
			// When status is 1, PublishTrack receives the old and new ids before the caller hears
			// back.
			if (track.id != trackId)
			{
				Debug.Log("TRACK IS PUBLISHED!");
				if (track.status == 1)
				{
					StorageManager.PublishTrack(track.id, trackId);
				}
			}
			callbackOk(trackId);
		}, delegate(string error)
		{
			callbackError(error);
		}, 3, string.Empty);
	}

	/// <summary>
	/// Returns the coroutine so the caller can hand it to CancelRequest. When offline it returns
	/// null after reporting the error. Both enums are sent as their int values.
	/// </summary>
	public Coroutine ListTracks(TracksFilter filterMode, TracksOrder sortMode, string textSearch, int currentPage, int maxResults, ListTracksOk callbackOk, PlayerProfileError callbackError)
	{
		if (this.m_currState == NetworkManagerState.OFFLINE)
		{
			Debug.LogError("SORRY, WE ARE OFFLINE!");
			callbackError("Offline");
			return null;
		}
		return this.m_clientPlayerProfile.ListTracks(PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, (int)filterMode, (int)sortMode, textSearch, currentPage, maxResults, delegate(MsgReturnListTracks result)
		{
			for (int i = 0; i < result.tracks.Count; i++)
			{
				// New ids are added to StorageManager.serverTracks. For a known id, CopyContent is
				// called on the fresh track with the cached one as argument, and the fresh object
				// then replaces the cached entry.
				if (!StorageManager.serverTracks.ContainsKey(result.tracks[i].id))
				{
					StorageManager.serverTracks.Add(result.tracks[i].id, result.tracks[i]);
				}
				else
				{
					result.tracks[i].CopyContent(StorageManager.serverTracks[result.tracks[i].id]);
					StorageManager.serverTracks[result.tracks[i].id] = result.tracks[i];
				}
			}
			callbackOk(result);
		}, delegate(string error)
		{
			callbackError(error);
		}, 3, string.Empty);
	}

	public void GetTrackData(int trackId, GetTrackDataOk callbackOk, PlayerProfileError callbackError)
	{
		if (this.m_currState == NetworkManagerState.OFFLINE)
		{
			Debug.LogError("SORRY, WE ARE OFFLINE!");
			callbackError("Offline");
			return;
		}
		// Content already in storage skips the request; the caller then gets the id with null
		// data, so callbacks must not depend on the string.
		if (StorageManager.IsContentAlreadyLoaded(trackId))
		{
			callbackOk(trackId, null);
			return;
		}
		this.m_clientPlayerProfile.GetTrackData(PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, trackId, delegate(int tId, string tData)
		{
			// Empty data fails with E50, and data that LoadTrackContentsFromStr rejects fails with
			// E51; both also record a GTD-prefixed code through SetLastErrorMsg.
			if (string.IsNullOrEmpty(tData))
			{
				g_Misc.SetLastErrorMsg("GTD:E50");
				callbackError("E50");
				return;
			}
			if (!StorageManager.LoadTrackContentsFromStr(tId, tData))
			{
				g_Misc.SetLastErrorMsg("GTD:E51");
				callbackError("E51");
				return;
			}
			callbackOk(tId, tData);
		}, delegate(string error)
		{
			callbackError(error);
		}, 3, string.Empty);
	}

	public void SetPlayerInfo(SetPlayerInfoOk callbackOk, PlayerProfileError callbackError)
	{
		// From here on, except in ValidatePlayerPurchase, the offline guard only logs and returns,
		// so neither callback is invoked while OFFLINE.
		if (this.m_currState == NetworkManagerState.OFFLINE)
		{
			Debug.LogError("SORRY, WE ARE OFFLINE!");
			return;
		}
		this.m_clientPlayerProfile.SetPlayerInfo(PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, PlayerProfile.gameData.info, delegate
		{
			Debug.Log("SetPlayerInfo: OK.");
			// The profile is saved before callbackOk runs, so the caller sees it already
			// persisted.
			PlayerProfile.SaveGame(true);
			callbackOk();
		}, delegate(string error)
		{
			callbackError(error);
		}, 3, string.Empty);
	}

	public void SendRaceResults(int cupId, int trackId, int playerPlace, GhostRecord result, SendRaceResultsOk callbackOk, PlayerProfileError callbackError)
	{
		if (this.m_currState == NetworkManagerState.OFFLINE)
		{
			Debug.LogError("SORRY, WE ARE OFFLINE!");
			return;
		}
		// The stored gameData.lastPayload is sent along with the race result.
		this.m_clientPlayerProfile.SendRaceResults(PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, cupId, trackId, playerPlace, result, PlayerProfile.gameData.lastPayload, delegate(MsgReturnSendRaceResults msgResult)
		{
			callbackOk(msgResult);
		}, delegate(string error)
		{
			callbackError(error);
		}, 3, string.Empty);
	}

	public Coroutine RetrieveRaceResults(int cupId, int trackId, RetrieveRaceResultsMode resultsMode, RetrieveRaceResultsOk callbackOk, PlayerProfileError callbackError)
	{
		// When offline this returns null without calling either callback.
		if (this.m_currState == NetworkManagerState.OFFLINE)
		{
			Debug.LogError("SORRY, WE ARE OFFLINE!");
			return null;
		}
		return this.m_clientPlayerProfile.RetrieveRaceResults(PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, cupId, trackId, (int)resultsMode, delegate(List<RaceResults> results, string payload)
		{
			// Track-results mode first makes sure the track content is loaded through
			// GetTrackData, which answers at once if it is already stored. Only then does it
			// report, and an error from that call is passed on instead of the results.
			if (resultsMode == RetrieveRaceResultsMode.RetrieveTrackResults)
			{
				this.GetTrackData(trackId, delegate(int tId, string trackData)
				{
					// Results go out sorted ascending by RaceTime, e.g. times 41.2, 38.7 and 40.0
					// arrive as 38.7, 40.0, 41.2.
					callbackOk(results.OrderBy((RaceResults r) => r.RaceTime).ToList<RaceResults>(), payload);
				}, delegate(string error)
				{
					callbackError(error);
				});
			}
			else
			{
				callbackOk(results.OrderBy((RaceResults r) => r.RaceTime).ToList<RaceResults>(), payload);
			}
		}, delegate(string error)
		{
			callbackError(error);
		}, 3, string.Empty);
	}

	public void GetTrackScreenshot(TrackEntity track, GetTrackScreenshotOk callbackOk, PlayerProfileError callbackError)
	{
		if (this.m_currState == NetworkManagerState.OFFLINE)
		{
			Debug.LogError("SORRY, WE ARE OFFLINE!");
			return;
		}
		this.m_clientPlayerProfile.GetTrackScreenshot(PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, track.id, delegate(Texture2D texture)
		{
			callbackOk(texture);
		}, delegate(string error)
		{
			callbackError(error);
		}, 3, string.Empty);
	}

	public void SavePlayerGarage(string carSelId, string garageString, PlayerSaveGarageOk callbackOk, PlayerProfileError callbackError)
	{
		if (this.m_currState == NetworkManagerState.OFFLINE)
		{
			Debug.LogError("SORRY, WE ARE OFFLINE!");
			return;
		}
		this.m_clientPlayerProfile.PlayerSaveGarage(PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, carSelId, garageString, delegate(MsgReturnPlayerSaveGarage result)
		{
			callbackOk(result);
		}, delegate(string error)
		{
			callbackError(error);
		}, 3, string.Empty);
	}

	public void OpenPlayerChest(string chestId, bool useTokens, PlayerOpenChestOk callbackOk, PlayerProfileError callbackError)
	{
		if (this.m_currState == NetworkManagerState.OFFLINE)
		{
			Debug.LogError("SORRY, WE ARE OFFLINE!");
			return;
		}
		this.m_clientPlayerProfile.PlayerOpenChest(PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, chestId, useTokens, delegate(MsgReturnPlayerOpenChest result)
		{
			callbackOk(result);
		}, delegate(string error)
		{
			callbackError(error);
		}, 3, string.Empty);
	}

	public void ManagePlayerChests(int chestNum, PlayerManageChestsOk callbackOk, PlayerProfileError callbackError)
	{
		if (this.m_currState == NetworkManagerState.OFFLINE)
		{
			Debug.LogError("SORRY, WE ARE OFFLINE!");
			return;
		}
		this.m_clientPlayerProfile.PlayerManageChests(PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, chestNum, delegate(Slots slots)
		{
			callbackOk(slots);
		}, delegate(string error)
		{
			callbackError(error);
		}, 3, string.Empty);
	}

	public void LevelUp(PlayerLevelUpOk callbackOk, PlayerProfileError callbackError)
	{
		if (this.m_currState == NetworkManagerState.OFFLINE)
		{
			Debug.LogError("SORRY, WE ARE OFFLINE!");
			return;
		}
		this.m_clientPlayerProfile.PlayerLevelUp(PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, delegate(PlayerInfo playerInfo)
		{
			callbackOk(playerInfo);
		}, delegate(string error)
		{
			callbackError(error);
		}, 3, string.Empty);
	}

	public void LeagueUp(SeasonLeagueUpOk callbackOk, PlayerProfileError callbackError)
	{
		if (this.m_currState == NetworkManagerState.OFFLINE)
		{
			Debug.LogError("SORRY, WE ARE OFFLINE!");
			return;
		}
		this.m_clientPlayerProfile.SeasonLeagueUp(PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, delegate(MsgReturnSeasonLeagueUp result)
		{
			callbackOk(result);
		}, delegate(string error)
		{
			callbackError(error);
		}, 3, string.Empty);
	}

	public void UseCauldron(CauldronOpMode opMode, List<KartPartStats> parts, List<KartColor> colors, PlayerUseCauldronOk callbackOk, PlayerProfileError callbackError)
	{
		if (this.m_currState == NetworkManagerState.OFFLINE)
		{
			Debug.LogError("SORRY, WE ARE OFFLINE!");
			return;
		}
		// opMode is sent as its int value, alongside the part and color lists.
		this.m_clientPlayerProfile.PlayerUseCauldron(PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, (int)opMode, parts, colors, delegate(MsgReturnPlayerUseCauldron result)
		{
			callbackOk(result);
		}, delegate(string error)
		{
			callbackError(error);
		}, 3, string.Empty);
	}

	public void UnlockWorld(int worldNum, PlayerUnlockWorldOk callbackOk, PlayerProfileError callbackError)
	{
		if (this.m_currState == NetworkManagerState.OFFLINE)
		{
			Debug.LogError("SORRY, WE ARE OFFLINE!");
			return;
		}
		this.m_clientPlayerProfile.PlayerUnlockWorld(PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, worldNum, delegate
		{
			callbackOk();
		}, delegate(string error)
		{
			callbackError(error);
		}, 3, string.Empty);
	}

	public void TutorialSetValue(string key, int value, TutorialSetValueOk callbackOk, PlayerProfileError callbackError)
	{
		if (this.m_currState == NetworkManagerState.OFFLINE)
		{
			Debug.LogError("SORRY, WE ARE OFFLINE!");
			return;
		}
		this.m_clientPlayerProfile.TutorialSetValue(PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, key, value, delegate
		{
			callbackOk();
		}, delegate(string error)
		{
			callbackError(error);
		}, 3, string.Empty);
	}

	public void PlayerSendRating(int cupId, int trackId, int ratingStars, PlayerSendRatingOk callbackOk, PlayerProfileError callbackError)
	{
		if (this.m_currState == NetworkManagerState.OFFLINE)
		{
			Debug.LogError("SORRY, WE ARE OFFLINE!");
			return;
		}
		this.m_clientPlayerProfile.PlayerSendRating(PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, cupId, trackId, ratingStars, delegate
		{
			callbackOk();
		}, delegate(string error)
		{
			callbackError(error);
		}, 3, string.Empty);
	}

	public void ReportTrackError(int cupId, int trackId, string errorMsg, ReportTrackErrorOk callbackOk, PlayerProfileError callbackError)
	{
		if (this.m_currState == NetworkManagerState.OFFLINE)
		{
			Debug.LogError("SORRY, WE ARE OFFLINE!");
			return;
		}
		// The device model string from SystemInfo is attached to the report; the same is done for
		// ghost errors below.
		string deviceInfo = SystemInfo.deviceModel;
		this.m_clientPlayerProfile.ReportTrackError(PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, cupId, trackId, errorMsg, deviceInfo, delegate(MsgReturnReportTrackError result)
		{
			callbackOk(result);
		}, delegate(string error)
		{
			callbackError(error);
		}, 3, string.Empty);
	}

	public void ReportGhostError(string raceId, string ghostId, int errorCount, int errorSum, ReportGhostErrorOk callbackOk, PlayerProfileError callbackError)
	{
		if (this.m_currState == NetworkManagerState.OFFLINE)
		{
			Debug.LogError("SORRY, WE ARE OFFLINE!");
			return;
		}
		string deviceInfo = SystemInfo.deviceModel;
		this.m_clientPlayerProfile.ReportGhostError(PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, raceId, ghostId, errorCount, errorSum, deviceInfo, delegate(MsgReturnReportGhostError result)
		{
			callbackOk(result);
		}, delegate(string error)
		{
			callbackError(error);
		}, 3, string.Empty);
	}

	public void EndedCupDone(string endedCupId, EndedCupDoneOk callbackOk, PlayerProfileError callbackError)
	{
		if (this.m_currState == NetworkManagerState.OFFLINE)
		{
			Debug.LogError("SORRY, WE ARE OFFLINE!");
			return;
		}
		this.m_clientPlayerProfile.EndedCupDone(PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, endedCupId, delegate(MsgReturnEndedCupDone result)
		{
			callbackOk(result);
		}, delegate(string error)
		{
			callbackError(error);
		}, 3, string.Empty);
	}

	public void EndedSeasonDone(string endedSeasonId, EndedSeasonDoneOk callbackOk, PlayerProfileError callbackError)
	{
		if (this.m_currState == NetworkManagerState.OFFLINE)
		{
			Debug.LogError("SORRY, WE ARE OFFLINE!");
			return;
		}
		this.m_clientPlayerProfile.EndedSeasonDone(PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, endedSeasonId, delegate(MsgReturnEndedSeasonDone result)
		{
			callbackOk(result);
		}, delegate(string error)
		{
			callbackError(error);
		}, 3, string.Empty);
	}

	public void PlayerRefillLives(RefillLivesMode mode, PlayerRefillLivesOk callbackOk, PlayerProfileError callbackError)
	{
		if (this.m_currState == NetworkManagerState.OFFLINE)
		{
			Debug.LogError("SORRY, WE ARE OFFLINE!");
			return;
		}
		this.m_clientPlayerProfile.PlayerRefillLives(PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, (int)mode, delegate(MsgReturnPlayerRefillLives result)
		{
			callbackOk(result);
		}, delegate(string error)
		{
			callbackError(error);
		}, 3, string.Empty);
	}

	public void BuyChestOffer(string offerId, BuyChestOfferOk callbackOk, PlayerProfileError callbackError)
	{
		if (this.m_currState == NetworkManagerState.OFFLINE)
		{
			Debug.LogError("SORRY, WE ARE OFFLINE!");
			return;
		}
		this.m_clientPlayerProfile.BuyChestOffer(PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, offerId, delegate(MsgReturnBuyChestOffer result)
		{
			callbackOk(result);
		}, delegate(string error)
		{
			callbackError(error);
		}, 3, string.Empty);
	}

	public void ListAvailableProducts(ListAvailableProductsOk callbackOk, PlayerProfileError callbackError)
	{
		if (this.m_currState == NetworkManagerState.OFFLINE)
		{
			Debug.LogError("SORRY, WE ARE OFFLINE!");
			return;
		}
		this.m_clientPlayerProfile.ListAvailableProducts(PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, delegate(MsgReturnListAvailableProducts result)
		{
			callbackOk(result);
		}, delegate(string error)
		{
			callbackError(error);
		}, 3, string.Empty);
	}

	public void ValidatePlayerPurchase(string receipt, string transactionId, string productId, ValidatePlayerPurchaseOk callbackOk, PlayerProfileError callbackError)
	{
		if (this.m_currState == NetworkManagerState.OFFLINE)
		{
			// Like the track methods, this reports "Offline" through callbackError.
			Console.LogError("SORRY, WE ARE OFFLINE!");
			callbackError("Offline");
			return;
		}
		this.m_clientPlayerProfile.ValidatePlayerPurchase(PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, receipt, transactionId, productId, delegate(PurchasedProducts purchasedProducts, Pocket playerPocket)
		{
			// The server's pocket replaces the local one before callbackOk runs, so the caller
			// already sees the updated gameData.
			PlayerProfile.gameData.pocket = playerPocket;
			callbackOk(purchasedProducts, playerPocket);
		}, delegate(string errorCode)
		{
			Console.LogError("Validate Player Purchase Error!:" + errorCode);
			callbackError(errorCode);
		}, 3, string.Empty);
	}

	private void Update()
	{
		if (this.m_currState == NetworkManagerState.WAIT_MASTER_SERVER_ADDRESS)
		{
			// Polled every frame; any non-empty base URL moves the machine on to profile checking.
			if (GetMasterServerAddress.m_serverBaseURL.Length > 0)
			{
				this.EnterNetworkState(NetworkManagerState.CHECK_PLAYER_PROFILE);
			}
		}
		else if (this.m_currState == NetworkManagerState.OFFLINE)
		{
			// While OFFLINE, a saving GetPlayerData is started each time 0.5 seconds of frame time
			// add up. A success moves the state to NULL or DOWNLOAD_NEW_VERSION, which ends the
			// retries; a failure leaves the state unchanged, so they go on.
			this.m_requestTimer += Time.deltaTime;
			if (this.m_requestTimer >= 0.5f)
			{
				this.m_requestTimer = 0f;
				this.GetPlayerData(true, false);
			}
		}
	}

	private void EnterNetworkState(NetworkManagerState newState)
	{
		// Re-entering the current state is ignored, so entry actions such as loading the save run
		// only on a real transition.
		if (newState == this.m_currState)
		{
			return;
		}
		this.m_currState = newState;
		this.DebugLogMessage("Entering State: " + newState);
		switch (newState)
		{
		case NetworkManagerState.NULL:
			break;
		case NetworkManagerState.CHECK_PLAYER_PROFILE:
			// Loads the local save, then either refreshes the stored account or, when the login is
			// not valid, registers a new player first.
			PlayerProfile.LoadGame(delegate(bool status, bool restartGame)
			{
				if (PlayerProfile.gameData.login.IsValid())
				{
					this.GetPlayerData(true, false);
				}
				else
				{
					PlayerInfo newPlayerInfo = new PlayerInfo(string.Empty, "_new_player_", 0, 0);
					this.m_clientPlayerProfile.CreateNewPlayer(g_Misc.CreateToken(32), newPlayerInfo, delegate(string playerId, string playerPassCode, string playerToken)
					{
						// Here the token goes onto the freshly built newPlayerInfo, and the login
						// built from it is written to disk by the following GetPlayerData(true,
						// ...) once it succeeds.
						newPlayerInfo.token = playerToken;
						PlayerProfile.gameData.login = new PlayerLogin(playerId, playerPassCode, newPlayerInfo);
						this.GetPlayerData(true, false);
					}, delegate(string errorCode)
					{
						// Failure is only logged, and the state stays at CHECK_PLAYER_PROFILE,
						// which Update does not poll.
						Debug.LogError("Create New Player Error!:" + errorCode);
					}, 3, string.Empty);
				}
			});
			break;
		case NetworkManagerState.DOWNLOAD_NEW_VERSION:
			break;
		}
	}

	/// <summary>
	/// Writes m_currState directly rather than through EnterNetworkState, so no entry action or log
	/// runs; m_refreshPlayerRankings goes back to true.
	/// </summary>
	public void Reset()
	{
		this.m_requestTimer = 0f;
		this.m_currState = NetworkManagerState.NULL;
		ManagerNetwork.m_isPlayerDataLoaded = false;
		ManagerNetwork.m_isPlayerDataError = false;
		ManagerNetwork.m_refreshPlayerRankings = true;
	}

	private void DebugLogMessage(object message)
	{
		if (this.m_debugLog)
		{
			Debug.Log("ClientManager> " + message);
		}
	}

	/// <summary>
	/// Sent as its int value (Reset 0 through Activate 3), so member order is part of the request.
	/// </summary>
	public enum CauldronOpMode
	{
		Reset,
		AddItems,
		SetTarget,
		Activate
	}

	/// <summary>
	/// Cast to int for PlayerRefillLives, so member order fixes the value sent.
	/// </summary>
	public enum RefillLivesMode
	{
		StoryMode,
		Championships
	}

	/// <summary>
	/// Cast to int for ListTracks, so reordering members changes the filter the server receives.
	/// </summary>
	public enum TracksFilter
	{
		MyTracks,
		DailyTracks,
		FeaturedTracks,
		StoryMode,
		Championships,
		TrendingTracks
	}

	/// <summary>
	/// Cast to int for ListTracks, so member order fixes the sort value sent.
	/// </summary>
	public enum TracksOrder
	{
		MostRecent,
		BestRated,
		MostPlayed,
		ShortestRace,
		LongestRace
	}
}
