/*
 * Tests for the chest slots and the chest picture saver. Each test starts from a fresh GameData
 * and builds slots from hand-written JSON through JsonUtility, the way a server reply would
 * arrive. The timer assertions use wall-clock time: a real sleep between engine steps moves chests
 * toward ready, and the checks on remaining seconds allow a range of a few seconds for elapsed
 * time and rounding.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Xunit;

// The chest slots: a chest from the server becomes ready when its readyOn seconds have passed since its timer
// started; the chests button counts the ready ones every frame. The chest spawner saves each chest's picture.
public class ChestTests : GameTest
{
	/// <summary>
	/// PlayerProfile.gameData is static and xUnit builds a new instance for each test, so slot
	/// state never carries over from one test into the next.
	/// </summary>
	public ChestTests()
	{
		PlayerProfile.gameData = new GameData();
	}

	/// <summary>
	/// Tokens are fixed at 10 and theme is empty. An empty id and type give an empty slot, as
	/// IsSlotEmpty(2) shows in the first test.
	/// </summary>
	private static string ChestJson(string id, string type, int readyOn)
	{
		return "{\"id\":\"" + id + "\",\"type\":\"" + type + "\",\"theme\":\"\",\"tokens\":10,\"readyOn\":" + readyOn + "}";
	}

	// The slots as the server's reply carries them.
	private static Slots SlotsFromServer(params string[] chests)
	{
		return JsonUtility.FromJson<Slots>("{\"openedChests\":0,\"chests\":[" + string.Join(",", chests) + "],\"instantChests\":[]}");
	}

	[Fact]
	public void ChestsButtonCountsAChestOnceItsTimeHasPassed()
	{
		// The four slots hold chests that are ready at once (readyOn 0), after 2 seconds and after
		// an hour, with slot 2 left empty.
		PlayerProfile.gameData.slots = SlotsFromServer(ChestJson("c1", "T1", 0), ChestJson("c2", "T2", 2),
			ChestJson("", "", 0), ChestJson("c3", "T3", 3600));
		new GameObject("ManagerTime").AddComponent<ManagerTime>();
		GameObject buttonObject = new GameObject("ButtonChests");
		ButtonChests button = buttonObject.AddComponent<ButtonChests>();
		button.m_counterContainer = new GameObject("Counter").transform;
		button.m_counterContainer.parent = buttonObject.transform;
		button.m_counterLabel = button.m_counterContainer.gameObject.AddComponent<UILabel>();

		EngineLoop.Step(0.1f);

		// On the first frame only c1 is ready, so the counter shows "1".
		Assert.Equal("1", button.m_counterLabel.text);
		Assert.True(button.m_counterContainer.gameObject.activeSelf);
		Assert.False(PlayerProfile.gameData.slots.IsReadyChestOnSlot(1));
		Assert.True(PlayerProfile.gameData.slots.IsSlotEmpty(2));

		// After just over a second of real time, a frame shows c2 as ready too.
		Thread.Sleep(1100);
		EngineLoop.Step(0.1f);

		Assert.Equal("2", button.m_counterLabel.text);
		Assert.True(PlayerProfile.gameData.slots.IsReadyChestOnSlot(1));
		Assert.False(PlayerProfile.gameData.slots.IsReadyChestOnSlot(3));
		// The hour-long chest has lost about 1.2 s, so it reports 3597 to 3599 seconds left rather
		// than 3600.
		Assert.InRange(PlayerProfile.gameData.slots.chests[3].GetRemainingSeconds(), 3597, 3599);
	}

	[Fact]
	public void NewChestTakesTheFirstEmptySlotAndNoneFitsWhenFull()
	{
		Slots slots = SlotsFromServer(ChestJson("a", "T1", 60), ChestJson("", "", 0), ChestJson("", "", 0), ChestJson("", "", 0));

		// Slot 0 holds "a", so "b" goes into slot 1, and slot 2 becomes the first empty one. Its
		// 600 s timer reads 598 or 599.
		slots.AddChestToSlot(JsonUtility.FromJson<Chest>(ChestJson("b", "T2", 600)));
		Assert.Equal("b", slots.chests[1].id);
		Assert.Equal(2, slots.GetFirstEmptySlot());
		Assert.InRange(slots.chests[1].GetRemainingSeconds(), 598, 599);

		slots.AddChestToSlot(JsonUtility.FromJson<Chest>(ChestJson("c", "T1", 60)));
		slots.AddChestToSlot(JsonUtility.FromJson<Chest>(ChestJson("d", "T1", 60)));
		Assert.True(slots.IsSlotsFull());
		Assert.Equal(-1, slots.GetFirstEmptySlot());

		// Once all four slots are taken, adding a chest returns false, as does adding at index 4,
		// past the last slot. The slot contents stay as they were.
		Assert.False(slots.AddChestToSlot(JsonUtility.FromJson<Chest>(ChestJson("e", "T1", 60))));
		Assert.False(slots.AddChestToSlot(new Chest(), 4));
		Assert.Equal(new[] { "a", "b", "c", "d" }, new[] { slots.chests[0].id, slots.chests[1].id, slots.chests[2].id, slots.chests[3].id });
		Assert.Equal(4, slots.GetTotalSlotChests());

		// Emptying slot 2 makes it the first free slot again.
		slots.EmptySlot(2);
		Assert.False(slots.IsSlotsFull());
		Assert.Equal(2, slots.GetFirstEmptySlot());
	}

	[Fact]
	public void InstantChestsAreAddedOnceById()
	{
		Slots slots = SlotsFromServer(ChestJson("", "", 0), ChestJson("", "", 0), ChestJson("", "", 0), ChestJson("", "", 0));
		Chest a = JsonUtility.FromJson<Chest>(ChestJson("i1", "T1", 0));
		Chest b = JsonUtility.FromJson<Chest>(ChestJson("i2", "T2", 0));
		Chest c = JsonUtility.FromJson<Chest>(ChestJson("i3", "T3", 0));

		slots.AddInstantChests(new List<Chest> { a, b });
		// The second list repeats id "i2" as a new object. Because only the first copy is kept,
		// Assert.Same on b holds and the total is 3, not 4.
		slots.AddInstantChests(new List<Chest> { JsonUtility.FromJson<Chest>(ChestJson("i2", "T2", 0)), c });

		Assert.Equal(3, slots.GetTotalInstantChests());
		Assert.Same(b, slots.GetInstantChestById("i2"));
		Assert.Same(a, slots.GetFirstInstantChest());
	}

	[Fact]
	public void ChestPicturesAreSavedOneAfterTheOtherAndEachCaptureFreesTheLastOnesTextures()
	{
		SpawnChest spawner = new GameObject("ChestSpawner").AddComponent<SpawnChest>();
		spawner.m_saveViewport = new GameObject("Viewport").AddComponent<SaveViewport>();
		spawner.m_saveViewport.m_cam = new GameObject("Camera").AddComponent<Camera>();
		spawner.m_saveViewport.m_textureSize = new Rect(0f, 0f, 4f, 4f);
		// The base path is made relative to Application.dataPath so that the saved pictures land
		// in the test's dataPath.
		spawner.m_saveViewport.m_basePath = System.IO.Path.GetRelativePath(Application.dataPath, dataPath);
		spawner.m_type = 1;

		spawner.SaveToTexture();
		Texture2D first = spawner.m_saveViewport.m_alphaTexture;
		spawner.m_type = 2;
		spawner.SaveToTexture();

		// Each capture writes its own file, named after m_type (1 and 2).
		Assert.True(System.IO.File.Exists(System.IO.Path.Combine(dataPath, "New_FX_frame_CarAdventure_1.png")));
		Assert.True(System.IO.File.Exists(System.IO.Path.Combine(dataPath, "New_FX_frame_CarAdventure_2.png")));
		// Unity's overloaded == treats a destroyed object as null, so this shows that the second
		// capture destroyed the first capture's texture.
		Assert.True(first == null);
		Assert.True(spawner.m_saveViewport.m_alphaTexture != null);
	}
}
