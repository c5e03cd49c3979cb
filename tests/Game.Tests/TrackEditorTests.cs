using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

// The road editor's auto-connect: a road of known parts found between two open ends of the track.
public class TrackEditorTests : GameTest
{
	public TrackEditorTests()
	{
		TrackScene.NewRun();
	}

	[Fact]
	public void AutoconnectFindsARoadThatClosesTheLoop()
	{
		TrackBehaviour track = TrackWithStartLine();
		TrackPart start = track.trackParts[0];
		// the road turns round and ends heading left, two tiles right of the tile before the start line
		TrackScene.LayRoad(track, start.target, TrackScene.RIGHT, TrackScene.STRAIGHT, TrackScene.RIGHT,
			TrackScene.STRAIGHT, TrackScene.RIGHT);
		TrackPart end = track.trackParts.Last();

		int[] road = Autoconnect(new TrackPartConnector2(end, end.target), new TrackPartConnector2(start, start.pivot));

		Assert.NotNull(road);
		TrackScene.LayRoad(track, end.target, road);
		Assert.Same(track.trackParts.Last(), start.previous[0]);
		Assert.Equal(track.trackParts.Count, track.trackParts.Select(p => p.gridPosition).Distinct().Count());
		Assert.True(track.entity.contents.segments.Single().isCyclic);
	}

	[Fact]
	public void AutoconnectFindsNoRoadWhenTheRoadFillsTheTileBeforeTheOtherEnd()
	{
		TrackBehaviour track = TrackWithStartLine();
		TrackPart start = track.trackParts[0];
		// the road turns round and runs left across the tile just before the start line
		TrackScene.LayRoad(track, start.target, TrackScene.RIGHT, TrackScene.RIGHT, TrackScene.STRAIGHT,
			TrackScene.RIGHT, TrackScene.STRAIGHT, TrackScene.STRAIGHT);
		TrackPart end = track.trackParts.Last();

		Assert.Null(Autoconnect(new TrackPartConnector2(end, end.target), new TrackPartConnector2(start, start.pivot)));
		Assert.Equal(7, track.trackParts.Count);
		Assert.Null(start.previous[0]);
	}

	// The editor's track right after a new track is opened: the start line alone.
	static TrackBehaviour TrackWithStartLine()
	{
		TrackBehaviour track = TrackScene.CreateTrack();
		TrackPart start = track.GetComponentInChildren<TrackPart>();
		start.SetEntity(TrackPartsFactory.GetTrackPartInfo(TrackScene.STARTLINE));
		start.UpdateGridPosition();
		track.trackParts.Add(start);
		track.entity.contents = new TrackContents();
		return track;
	}

	// Drags from one end onto the other and runs the player loop until the searches end (well before their time-out).
	static int[] Autoconnect(TrackPartConnector2 from, TrackPartConnector2 to)
	{
		TrackAutoconnect.instance.InitializeAutoconnect(from, to);
		Assert.True(TrackAutoconnect.instance.IsSearching);
		Stopwatch watch = Stopwatch.StartNew();
		while (TrackAutoconnect.instance.IsSearching && watch.Elapsed.TotalSeconds < 10)
		{
			EngineLoop.Step(0.02f);
			Thread.Sleep(1);
		}
		Assert.False(TrackAutoconnect.instance.IsSearching);
		return TrackAutoconnect.instance.LastRoad?.ToArray();
	}
}
