/*
 * Builds parts with Part, garages on the static PlayerProfile.gameData and kart objects with
 * KartBuild, then checks stat sums, equip swaps, the stat table, the item list and paint. Both
 * KartStatsGhost and KartStatsPlayer feed KartBuild. The garage tests edit a copy of a player car
 * and write it back with Garage.SetCarAt, so a car fetched before the write shows the result. The
 * constructor resets the static game data and prefab set, so garages and materials don't carry
 * over between tests.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The kart builds the garage makes from a car's parts, the stats they sum to, the garage's equip rules and its item list.
public class KartTests : GameTest
{
	public KartTests()
	{
		PlayerProfile.gameData = new GameData();
		PrefabManager.PrefabEntity = null;
	}

	/// <summary>
	/// Apart from speed and special, every part has the same stats, so six parts sum to
	/// acceleration 6, offroad 30 and weight 60.
	/// </summary>
	private static KartPartStats Part(string id, string part, int speed, string special = "", int points = 0)
	{
		return new KartPartStats
		{
			id = id, car = "CarDragon", part = part, rarity = "Normal", speed = speed, acceleration = 1, handling = 2,
			drifting = 3, boost = 4, offroad = 5, weight = 10, specialType = special, specialPoints = points
		};
	}

	private static List<KartPartStats> SixParts()
	{
		// Speeds 1 to 6 sum to 21. Nitro comes from the cockpit and the rear (2 + 3 = 5), Shield 1
		// from the front, and SuperDrift 4 from the spoiler.
		return new List<KartPartStats>
		{
			Part("c", "Cockpit", 1, "Nitro", 2), Part("f", "Front", 2, "Shield", 1), Part("r", "Rear", 3, "Nitro", 3),
			Part("fw", "FrontWheel", 4), Part("rw", "RearWheel", 5), Part("s", "Spoiler", 6, "SuperDrift", 4)
		};
	}

	// The player's garage: the six parts above, a second cockpit, and one car "1" wearing the six.
	private static Garage PlayerGarage()
	{
		Garage garage = PlayerProfile.gameData.garage;
		garage.parts.AddRange(SixParts());
		// No car wears this part; it has speed 9 and 5 Shield points, against the first cockpit's
		// speed 1 and 2 Nitro points.
		garage.parts.Add(Part("c2", "Cockpit", 9, "Shield", 5));
		// The car id comes first, then the part ids in the order cockpit, front, rear, front
		// wheel, rear wheel, spoiler, then the paint id; GetGarageString writes them back in this
		// order.
		garage.cars.Add(new KartStatsPlayer("1", "c", "f", "r", "fw", "rw", "s", "0"));
		garage.selCarId = "1";
		return garage;
	}

	[Fact]
	public void GarageBuildsAWholeKartWithEachWheelOnItsSide()
	{
		Transform container = new GameObject("CarContainer").transform;

		KartBuild build = new KartBuild(new KartStatsGhost(SixParts()));
		build.InitKart(container, true);
		build.CentralizeKartPosition();

		Assert.True(build.IsKartComplete());
		Assert.Equal(KartName.CarDragon, build.cockpit.kartName);
		Assert.Same(container, build.kartBodyContainer.parent);
		Assert.True(build.spoiler.transform.IsChildOf(build.rear.transform));
		Assert.Equal(WheelPosition.Left, build.wheelFrontL.wheelPosition);
		Assert.Equal(WheelPosition.Right, build.wheelRearR.wheelPosition);
		Assert.True(build.wheelFrontL.transform.position.x < 0f && build.wheelFrontR.transform.position.x > 0f);
		Assert.True(build.wheelRearL.transform.position.x < 0f && build.wheelRearR.transform.position.x > 0f);
		// Front wheels are placed ahead of the cockpit along z and rear wheels behind it.
		Assert.True(build.wheelFrontL.transform.position.z > build.cockpit.transform.position.z);
		Assert.True(build.wheelRearL.transform.position.z < build.cockpit.transform.position.z);
		// Centred for the garage: the wheels stand on the floor.
		Assert.Equal(0f, build.wheelFrontR.baseHelper.position.y, 3);
		Assert.Equal(0f, build.wheelRearL.baseHelper.position.y, 3);
	}

	[Fact]
	public void BuildMissingAPartIsNotMadeAndItsPartsAreDropped()
	{
		List<KartPartStats> parts = SixParts();
		parts.RemoveAll(p => p.part == "FrontWheel");
		Transform container = new GameObject("CarContainer").transform;

		KartBuild build = new KartBuild(new KartStatsGhost(parts));
		build.InitKart(container, true);
		// One engine step runs before counting, so parts taken down during InitKart are gone from
		// the container.
		EngineLoop.Step(0.02f);

		Assert.False(build.IsKartComplete());
		Assert.Equal(0, container.childCount);
		// These are compared with == so that Unity's null check also catches a destroyed object,
		// which Assert.Null would not.
		Assert.True(build.cockpit == null);
		Assert.True(build.rear == null);
	}

	[Fact]
	public void KartStatsSumTheirPartsAndSpecialsCountOnlyTheirOwnType()
	{
		KartStatsGhost stats = new KartStatsGhost(SixParts());

		KartPartStats full = stats.GetFullStats(true);

		Assert.Equal(1 + 2 + 3 + 4 + 5 + 6, full.speed);
		Assert.Equal(6 * 5, full.offroad);
		Assert.Equal(60, full.weight);
		Assert.Equal(5, stats.GetSpecialPoints(KartSpecialType.Nitro));
		Assert.Equal(1, stats.GetSpecialPoints(KartSpecialType.Shield));
		Assert.Equal(4, stats.GetSpecialPoints(KartSpecialType.SuperDrift));

		// A changed part counts once the sum is refreshed.
		stats.GetCockpit().speed = 11;
		// The cockpit's speed goes from 1 to 11. Passing false returns the kept sum of 21, while
		// true recomputes it as 21 - 1 + 11 = 31.
		Assert.Equal(21, stats.GetFullStats(false).speed);
		Assert.Equal(31, stats.GetFullStats(true).speed);
	}

	[Fact]
	public void PickingAPartShowsTheStatChangeAndSavingKeepsItOnTheCar()
	{
		Garage garage = PlayerGarage();
		CarTableStats table = new GameObject("CarStats").AddComponent<CarTableStats>();
		// There are eleven stat rows, each with its number and a change label.
		table.m_nums = new CarTableStats.StatsNumber[11];
		for (int i = 0; i < table.m_nums.Length; i++)
		{
			table.m_nums[i] = new CarTableStats.StatsNumber
			{
				m_numDefault = new GameObject("Num").AddComponent<UILabel>(),
				m_numAux = new GameObject("Aux").AddComponent<UILabel>()
			};
		}
		table.m_dashBar = new GameObject("Dash").AddComponent<UISprite>();
		table.m_driftBar = new GameObject("Drift").AddComponent<UISprite>();
		table.m_shieldBar = new GameObject("Shield").AddComponent<UISprite>();
		EngineLoop.Step(0.02f);

		// The screen shows the car, then the player picks the other cockpit on a copy of it.
		KartStatsPlayer car = garage.GetSelCar();
		// SaveBars keeps this car's figures as the baseline that UpdateBars compares the edited
		// copy against.
		table.SaveBars(car);
		KartStatsPlayer edited = new KartStatsPlayer(car);
		edited.SetItem("c2", "Cockpit");
		table.UpdateBars(edited);

		// Speed is the car's 21, minus cockpit c's 1, plus c2's 9, giving 29; it is shown with
		// (+8) in the colour at index 1.
		Assert.Equal("29", table.m_nums[0].m_numDefault.text);
		Assert.Equal("(+8)", table.m_nums[0].m_numAux.text);
		Assert.Equal(CarTableStats.m_numColors[1], table.m_nums[0].m_numAux.color);
		// Every base stat other than speed is the same on both cockpits, so this row shows no
		// change and its label is hidden.
		Assert.False(table.m_nums[1].m_numAux.gameObject.activeSelf);
		// Nitro falls from 5 to 3 without c's 2 points, and Shield rises from 1 to 6 with c2's 5,
		// which fills the shield bar to 0.6.
		Assert.Equal("(-2)", table.m_nums[8].m_numAux.text);
		Assert.Equal("(+5)", table.m_nums[10].m_numAux.text);
		Assert.Equal(0.6f, table.m_shieldBar.fillAmount, 4);
		Assert.Equal("c", car.cockpit);

		// Saving the copy writes into the garage's own car: the car object fetched earlier now
		// reads 29 without a refresh, and c2 counts as equipped in place of c.
		garage.SetCarAt(edited, garage.GetSelCarIndex());

		Assert.Equal(29, car.GetFullStats(false).speed);
		Assert.True(garage.IsItemEquiped("c2", "Part"));
		Assert.False(garage.IsItemEquiped("c", "Part"));
		// A car's fields are separated by commas, and cars are joined with semicolons.
		Assert.Equal("1,c2,f,r,fw,rw,s,0", garage.GetGarageString());
	}

	[Fact]
	public void PartWornByAnotherCarIsSwappedForThisCarsOwn()
	{
		Garage garage = PlayerGarage();
		garage.parts.Add(Part("f2", "Front", 7));
		garage.cars.Add(new KartStatsPlayer("2", "c2", "f2", "r", "fw", "rw", "s", "0"));
		KartStatsPlayer car = garage.GetCarByIndex(0);
		KartStatsPlayer edited = new KartStatsPlayer(car);
		edited.SetItem("f2", "Front");

		// As the garage screen applies it: the other car gets the part this car gave up.
		KartStatsPlayer other = garage.GetCarByItem("f2", "Part");
		garage.SetCarItemById(other.id, car.GetItemId("Front"), "Front");
		garage.SetCarAt(edited, 0);

		Assert.Equal("2", other.id);
		Assert.Equal("f2", car.front);
		Assert.Equal("f", other.front);
		Assert.Same(other, garage.GetCarByItem("c2", "Part"));
		Assert.Same(car, garage.GetCarByItem("f2", "Part"));
		// Car 2 keeps c2: with the front it took over, its speed is 9 + 2 + 3 + 4 + 5 + 6 = 29.
		Assert.Equal(9 + 2 + 3 + 4 + 5 + 6, other.GetFullStats(false).speed);
		Assert.Equal("1,c,f2,r,fw,rw,s,0;2,c2,f,r,fw,rw,s,0", garage.GetGarageString());
	}

	[Fact]
	public void PaintPickedInTheListAfterThePartsIsTheOneMarkedSelected()
	{
		Garage garage = PlayerProfile.gameData.garage;
		garage.parts.Add(Part("c", "Cockpit", 1));
		garage.colors.Add(new KartColor { id = "0" });
		garage.LoadNewItems();
		ItemsStashGrid grid = StashGrid();
		// the same list element shows the cockpit, then the paint; picking it marks it as the garage screen does
		grid.FillPartsList(KartPartType.Cockpit, null, null);
		grid.FillColorsList(null, item => grid.SetSelected(item));

		((ItemGridElement)grid.m_endlessScroll.GetItemAt(0)).OnPressButton();

		Assert.True(((ItemStashData)grid.m_endlessScroll.m_itemDatas[0]).selected);
	}

	// The garage's item list with its tabs and a scroll list of one element.
	private static ItemsStashGrid StashGrid()
	{
		ItemsStashGrid grid = new GameObject("Items").AddComponent<ItemsStashGrid>();
		grid.m_tabSystem = new GameObject("Tabs").AddComponent<TabSystem>();
		grid.m_tabSystem.m_tabsGrid = new GameObject("TabsGrid").AddComponent<UIGrid>();
		grid.m_emptyLabel = new GameObject("Empty").AddComponent<UILabel>();
		GameObject scroll = new GameObject("Scroll");
		ItemGridElement element = new GameObject("Item").AddComponent<ItemGridElement>();
		element.transform.SetParent(scroll.transform, false);
		element.m_masterContainer = new GameObject("Master").AddComponent<UIWidget>();
		element.m_levelLabel = new GameObject("Level").AddComponent<UILabel>();
		element.m_levelDock = new GameObject("LevelDock").AddComponent<UISprite>();
		element.m_rarityWidgetsMaterial = new UIWidget[0];
		element.m_partIconTextures = new GameObject("PartIcon").AddComponent<PartIconTextures>();
		element.m_colorIconTextures = new GameObject("ColorIcon").AddComponent<ColorIconTextures>();
		element.m_colorIconTextures.m_defaultContainer = new GameObject("Default").transform;
		element.m_colorIconTextures.m_coloredContainer = new GameObject("Coloured").transform;
		grid.m_endlessScroll = scroll.AddComponent<EndlessScrollView>();
		return grid;
	}

	[Fact]
	public void EquippedColourPaintsTheGarageKart()
	{
		PrefabEntity prefabs = ScriptableObject.CreateInstance<PrefabEntity>();
		prefabs.kartBody = new Material(Shader.Find("Standard"));
		// The prefab set supplies the kart body material that the paint colours are set on.
		PrefabManager.PrefabEntity = prefabs;
		Garage garage = PlayerGarage();
		garage.colors.Add(new KartColor
		{
			id = "7", rarity = "Rare", color1_Color = "#FF0000", color2_Color = "#00FF00", color3_Color = "#0000FF",
			color1_SpecColor = "#808080", color2_SpecColor = "#808080", color3_SpecColor = "#808080",
			color1_RimColor = "#808080", color2_RimColor = "#808080", color3_RimColor = "#808080",
			color1_ReflectColor = "#000000", color2_ReflectColor = "#000000", color3_ReflectColor = "#000000"
		});
		KartStatsPlayer edited = new KartStatsPlayer(garage.GetSelCar());
		edited.color = "7";

		KartBuild build = new KartBuild(edited);
		build.InitKart(new GameObject("CarContainer").transform, true);

		Material body = build.cockpit.GetComponentInChildren<MeshRenderer>().sharedMaterial;
		Material end = build.front.GetComponentInChildren<MeshRenderer>().sharedMaterial;
		Material spoiler = build.spoiler.GetComponentInChildren<MeshRenderer>().sharedMaterial;
		// Each paint slot goes to its own part: colour 1 to the cockpit, colour 2 to the front and
		// colour 3 to the spoiler.
		Assert.Equal(Color.red, body.GetColor("_Color"));
		Assert.Equal(Color.green, end.GetColor("_Color"));
		Assert.Equal(Color.blue, spoiler.GetColor("_Color"));
		// Wheels keep their own material instead of taking a paint colour.
		Assert.Equal("Kart_Wheel", build.wheelRearL.GetComponentInChildren<MeshRenderer>().sharedMaterial.name);
	}
}
