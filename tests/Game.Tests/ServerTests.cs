/*
 * Tests for signing in and for tracks against a game server started inside the test process.
 * StartGame clears the static state of the first scene's boot objects, rebuilds them and waits
 * until the player's data loads. Requests answer in real time, so every wait goes through
 * StepUntil, which steps the engine loop until a callback has set a flag. Each test starts its own
 * server and stops it in finally, even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Xunit;

// The game's jobs through its server: ManagerNetwork (with GetMasterServerAddress and ClientPlayerProfile, as the
// first scene holds them) signs the player in, and publishes, lists and downloads tracks, against the server
// stand-in running in this process on 127.0.0.1.
public class ServerTests : GameTest
{
	// The boot objects of the first scene, pointed at the server; true once the player's data is loaded.
	internal static bool StartGame(GameServer.Server server, string masterServerUrl = null)
	{
		// These fields are static and survive between tests and between the two starts in one
		// test; if m_isPlayerDataLoaded kept true from an earlier run, the wait at the end would
		// pass at once.
		GetMasterServerAddress.m_instance = null;
		GetMasterServerAddress.m_serverBaseURL = string.Empty;
		GetMasterServerAddress.m_masterServerURL = masterServerUrl ?? server.EncryptedMasterUrl;
		// The test for a master page that gives no address expects m_serverBaseURL to end up as
		// server.BaseUrl, so this saved value is what the game falls back on.
		PlayerPrefs.SetString("sba", server.EncryptedBaseUrl);
		ManagerNetwork.instance = null;
		ManagerNetwork.m_isPlayerDataLoaded = false;
		ManagerNetwork.m_isPlayerDataError = false;
		PlayerProfile.gameData = new GameData();
		StorageManager.serverTracks.Clear();
		ScreenSeasonRewards.m_endedCup = null;
		new GameObject("MasterServer").AddComponent<GetMasterServerAddress>();
		GameObject network = new GameObject("Network");
		ClientPlayerProfile client = network.AddComponent<ClientPlayerProfile>();
		// The profile client is linked right after AddComponent, before any frame is stepped.
		network.AddComponent<ManagerNetwork>().m_clientPlayerProfile = client;
		// False when the data has not loaded within StepUntil's 500 frames.
		return StepUntil(() => ManagerNetwork.m_isPlayerDataLoaded);
	}

	// Steps the player loop (the requests answer in real time) until done, at most 500 frames.
	internal static bool StepUntil(Func<bool> done)
	{
		// The condition is checked before each step, so a condition already met costs no frame.
		// Each frame steps 0.02 s of game time and sleeps 5 ms, so the 500 frames wait at least
		// about 2.5 s of real time.
		for (int frame = 0; frame < 500 && !done(); frame++)
		{
			EngineLoop.Step(0.02f);
			Thread.Sleep(5);
		}
		// Checked once more, so a condition met on the very last step still counts.
		return done();
	}

	[Fact]
	public void NewPlayerGetsAnAccountAndTheSavedLoginSignsInAgainOnTheNextStart()
	{
		GameServer.Server server = GameServer.Server.Start(0, null);
		try
		{
			Assert.True(StartGame(server));
			PlayerLogin first = PlayerProfile.gameData.login;
			Assert.True(first.IsValid());
			Assert.Equal("_new_player_", PlayerProfile.gameData.info.gameName);
			Assert.Single(PlayerProfile.gameData.garage.cars);
			Assert.Equal(6, PlayerProfile.gameData.garage.parts.Count);

			// PlayerPrefs are not cleared here, so the second start signs in with the login saved
			// by the first.
			EngineLoop.Reset();
			Assert.True(StartGame(server));

			Assert.True(PlayerProfile.gameData.login.IsEqual(first));
			Assert.Single(PlayerProfile.gameData.garage.cars);
			Assert.False(ManagerNetwork.m_isPlayerDataError);
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void MasterServerPageThatIsNoAddressLeavesTheSavedAddressToSignInThrough()
	{
		GameServer.Server server = GameServer.Server.Start(0, null);
		try
		{
			// the master server's address leads to a page of the game server, an error reply
			Assert.True(StartGame(server, Common.Cryptography.AES.Encrypt(server.BaseUrl + "v1.0/", GameServer.Server.AddressPassword, false)));
			Assert.True(PlayerProfile.gameData.login.IsValid());
			Assert.Equal(server.BaseUrl, GetMasterServerAddress.m_serverBaseURL);
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void UnknownSavedLoginIsReplacedByANewAccount()
	{
		GameServer.Server server = GameServer.Server.Start(0, null);
		try
		{
			// An unknown id and passcode are saved before the start, so the start tries them
			// first.
			PlayerProfile.gameData.login = new PlayerLogin("999", "not-a-passcode", new PlayerInfo());
			PlayerProfile.SaveGame(true);

			Assert.True(StartGame(server));

			PlayerLogin login = PlayerProfile.gameData.login;
			Assert.True(login.IsValid());
			Assert.NotEqual("999", login.id);
			// The new login also replaced the old one under the "PL" key.
			Assert.True(PlayerProfile.LoadFromPlayerPrefs<PlayerLogin>("PL", true).IsEqual(login));
			Assert.Single(PlayerProfile.gameData.garage.cars);
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void PublishedTrackIsListedAndItsContentsDownload()
	{
		GameServer.Server server = GameServer.Server.Start(0, null);
		try
		{
			Assert.True(StartGame(server));
			TrackEntity track = StorageManager.AddNewTrack();
			track.name = "Server Loop";
			track.laps = 2;
			track.contents.occWorld = "world-7";
			track.contents.segments.Add(new TrackSegment { parts = new List<int> { 0, 2, 2, 1 }, isCyclic = true });
			track.status = (int)TrackStatus.Published;
			int savedId = 0;
			string error = null;
			// The callbacks only set locals; the loop below waits for either one.
			ManagerNetwork.instance.SaveTrack(track, id => savedId = id, e => error = e);
			Assert.True(StepUntil(() => savedId != 0 || error != null));
			Assert.Null(error);
			Assert.True(savedId > 0);
			Assert.Equal(savedId, track.id);

			MsgReturnListTracks listed = null;
			ManagerNetwork.instance.ListTracks(ManagerNetwork.TracksFilter.DailyTracks, ManagerNetwork.TracksOrder.MostRecent, string.Empty, 1, 50, r => listed = r, e => error = e);
			Assert.True(StepUntil(() => listed != null || error != null));
			Assert.Null(error);
			TrackEntity entry = Assert.Single(listed.tracks);
			Assert.Equal(new object[] { savedId, "Server Loop", 2, "_new_player_" }, new object[] { entry.id, entry.name, entry.laps, entry.author });
			Assert.Null(StorageManager.serverTracks[savedId].contents);

			string data = null;
			ManagerNetwork.instance.GetTrackData(savedId, (id, d) => data = d, e => error = e);
			Assert.True(StepUntil(() => data != null || error != null));
			Assert.Null(error);
			TrackContents downloaded = StorageManager.serverTracks[savedId].contents;
			Assert.Equal("world-7", downloaded.occWorld);
			Assert.Equal(new List<int> { 0, 2, 2, 1 }, Assert.Single(downloaded.segments).parts);
		}
		finally
		{
			server.Stop();
		}
	}
}
