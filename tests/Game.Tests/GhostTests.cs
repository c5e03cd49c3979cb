/*
 * Builds laps frame by frame with KartStateRecorder and checks that they come back unchanged from
 * three places: TrackGhostRecords, PlayerPrefs through StorageManager, and the strings
 * StorageManager writes. Lap puts the frame count into each recorder's id, and Kart supplies a
 * two-part build, so results can be read off ids and stat sums. Tracks are looked up through the
 * static StorageManager.serverTracks dictionary.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Ghosts: a kart's recorded states and build, kept as strings in a track's ghost records and in PlayerPrefs.
public class GhostTests : GameTest
{
	private const int TRACK_ID = 424242;

	public GhostTests()
	{
		// serverTracks is static and outlives a test, so a track left in it would leak into the
		// next one.
		StorageManager.serverTracks.Clear();
	}

	// A lap of the given length: steering, buttons (one of the extra byte), both pushes and the track distance
	// change over it; the kart moves along z.
	private static KartStateRecorder Lap(int frames)
	{
		KartStateRecorder recorder = new KartStateRecorder("ghost-" + frames);
		for (int i = 0; i < frames; i++)
		{
			KartInputState input = new KartInputState();
			input.SetAxis(Mathf.Sin(i * 0.1f));
			input.SetButton(InputButtonType.Accelerate, i % 3 != 0);
			input.SetButton(InputButtonType.Drift, i % 7 == 0);
			input.SetButton(InputButtonType.EnemyHitHard, i % 11 == 0);
			if (i % 5 == 0)
			{
				input.SetInnerExternalForce(new Vector3(i, 1f, -i));
			}
			if (i % 13 == 0)
			{
				input.SetOuterExternalForce(new Vector3(0f, -2f, i * 0.5f));
			}
			input.m_currDistanceToTrack = i * 0.25f;
			// z grows by 0.3 per frame, so frame 100 is at z = 30, as the first test reads back.
			KartParamsState position = new KartParamsState { currPosition = new Vector3(1f, 0.5f, i * 0.3f), currRotation = Quaternion.Euler(0f, i, 0f) };
			recorder.AddState(input, position);
		}
		return recorder;
	}

	private static KartStatsGhost Kart()
	{
		// Speeds 3 and 4 sum to 7, and only the cockpit brings Nitro points, 2 of them.
		return new KartStatsGhost(new List<KartPartStats>
		{
			new KartPartStats { id = "c", car = "CarFire", part = "Cockpit", speed = 3, specialType = "Nitro", specialPoints = 2 },
			new KartPartStats { id = "fw", car = "CarFire", part = "FrontWheel", speed = 4 }
		});
	}

	[Fact]
	public void RecordedLapComesBackFromTheTracksGhostRecords()
	{
		KartStateRecorder lap = Lap(120);
		TrackGhostRecords ghosts = new TrackGhostRecords();

		// As the track keeps a finished race: a copy of the recorder, with the kart's build.
		Assert.True(ghosts.AddGhostRecord(new KartStateRecorder(lap), Kart(), true));
		KartStateRecorder read = ghosts.GetGhostRecord(0);
		KartStatsGhost kart = ghosts.GetGhostKart(0);

		Assert.Equal("ghost-120", read.GetGhostId());
		// Besides the whole-recorder comparison, each frame's extra-byte button, its track
		// distance and whether it has a position state must match.
		Assert.True(lap.IsEqual(read));
		for (int i = 0; i < 120; i++)
		{
			KartInputState a, b;
			KartParamsState pa, pb;
			lap.GetStateAt(i, out a, out pa);
			Assert.True(read.GetStateAt(i, out b, out pb));
			Assert.Equal(a.GetButton(InputButtonType.EnemyHitHard), b.GetButton(InputButtonType.EnemyHitHard));
			Assert.Equal(a.m_currDistanceToTrack, b.m_currDistanceToTrack);
			Assert.Equal(pa == null, pb == null);
		}
		KartInputState state;
		KartParamsState param;
		read.GetStateAt(100, out state, out param);
		Assert.Equal(30f, param.currPosition.z, 3);
		// A 120-frame lap holds frames 0 to 119, so frame 120 is past the end.
		Assert.False(read.GetStateAt(120, out state, out param));
		Assert.Equal(7, kart.GetFullStats(true).speed);
		Assert.Equal(2, kart.GetSpecialPoints(KartSpecialType.Nitro));
		Assert.Equal("fw", kart.GetFrontWheel().id);
	}

	[Fact]
	public void TrackKeepsItsTenFastestGhostsBestFirst()
	{
		TrackGhostRecords ghosts = new TrackGhostRecords();
		for (int i = 0; i < TrackGhostRecords.MAX_RECORDS; i++)
		{
			// The lengths 20 + ((i * 7) % 10) * 3 come out as 20, 41, 32, 23, 44, 35, 26, 47, 38,
			// 29 for the first ten, all different and unsorted.
			Assert.True(ghosts.AddGhostRecord(Lap(20 + (i * 7) % 10 * 3), Kart(), true));
		}

		// With the records full, a 60-frame lap is slower than all of them and is refused; a
		// 10-frame lap is refused when the last argument is false, but with true it goes in and
		// pushes out the 47-frame lap, which leaves the 44-frame lap last.
		Assert.False(ghosts.AddGhostRecord(Lap(60), Kart(), true));
		Assert.False(ghosts.AddGhostRecord(Lap(10), Kart(), false));
		Assert.True(ghosts.AddGhostRecord(Lap(10), Kart(), true));

		Assert.Equal(TrackGhostRecords.MAX_RECORDS, ghosts.GetRecordCount());
		Assert.Equal("ghost-10", ghosts.GetGhostRecordId(ghosts.GetBestRecordIndex()));
		Assert.Equal("ghost-44", ghosts.GetGhostRecordId(TrackGhostRecords.MAX_RECORDS - 1));
		Assert.Equal(10, ghosts.GetGhostRecord(0).GetTotalFrames());
		Assert.Null(ghosts.GetGhostRecord(TrackGhostRecords.MAX_RECORDS));
	}

	[Fact]
	public void TrackGhostsSavedToPlayerPrefsLoadIntoTheTrackNextTime()
	{
		TrackEntity track = new TrackEntity { id = TRACK_ID };
		StorageManager.serverTracks[TRACK_ID] = track;
		KartStateRecorder lap = Lap(75);
		track.ghosts = new TrackGhostRecords();
		track.ghosts.AddGhostRecord(lap, Kart(), true);
		// A new TrackEntity put under the same id shows the saved ghost without any explicit load
		// call.
		StorageManager.SaveTrackGhostsToPlayerPrefs(TRACK_ID);

		TrackEntity again = new TrackEntity { id = TRACK_ID };
		StorageManager.serverTracks[TRACK_ID] = again;

		Assert.Equal(1, again.ghosts.GetRecordCount());
		Assert.True(lap.IsEqual(again.ghosts.GetGhostRecord(0)));
		Assert.Equal(7, again.ghosts.GetGhostKart(0).GetFullStats(true).speed);

		// DeleteGhostData clears the saved copy as well, so a later entity under this id finds no
		// ghosts.
		again.DeleteGhostData();
		TrackEntity third = new TrackEntity { id = TRACK_ID };
		StorageManager.serverTracks[TRACK_ID] = third;
		Assert.Equal(0, third.ghosts.GetRecordCount());
		StorageManager.serverTracks.Remove(TRACK_ID);
	}

	[Fact]
	public void GhostStringsThatCannotBeReadAreRefused()
	{
		string record = StorageManager.GetGhostRecordStr(Lap(60));
		byte[] cut = System.Convert.FromBase64String(record);
		// Dropping the last 5 bytes still gives valid Base64, but a cut record.
		System.Array.Resize(ref cut, cut.Length - 5);
		byte[] noise = new byte[64];
		for (int i = 0; i < noise.Length; i++)
		{
			noise[i] = (byte)(i * 37);
		}
		KartStateRecorder recorder;
		KartStatsGhost kart;

		Assert.True(StorageManager.GetGhostRecordFromStr("id", record, out recorder));
		Assert.False(StorageManager.GetGhostRecordFromStr("id", "not base64!", out recorder));
		Assert.False(StorageManager.GetGhostRecordFromStr("id", System.Convert.ToBase64String(cut), out recorder));
		Assert.False(StorageManager.GetGhostRecordFromStr("id", System.Convert.ToBase64String(noise), out recorder));
		// After a refused string the out parameter is null, not left holding the earlier result.
		Assert.Null(recorder);

		// A kart string may be plain JSON even where a compressed one is expected.
		Assert.True(StorageManager.GetGhostKartFromStr(StorageManager.GetGhostKartStr(Kart(), false), true, out kart));
		Assert.Equal(7, kart.GetFullStats(true).speed);
		Assert.False(StorageManager.GetGhostKartFromStr("AAAA", true, out kart));
	}
}
