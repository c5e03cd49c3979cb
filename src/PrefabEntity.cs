/*
 * One ScriptableObject asset that holds references to the shared kart, track, weapon, material, UI
 * and effect resources, read through PrefabManager.PrefabEntity after a PrefabContainer publishes
 * it. Header attributes only group the fields in the Inspector, and any field left unassigned in
 * the asset stays null for every reader.
 */
using UnityEngine;
[System.Serializable]
public class PrefabEntity : ScriptableObject
{
	[HeaderAttribute("Karts")]
	public GameObject Kart;

	[HeaderAttribute("KartsConfigs")]
	public KartConfigGlobal inputConfigGlobal;
	public KartVisualConfigGlobal visualConfigGlobal;

	[HeaderAttribute("TrackParts")]
	public GameObject ItemBox;
	/// <summary>
	/// PortalPair and Portals are separate references and may point to different prefabs.
	/// </summary>
	public GameObject PortalPair;
	public GameObject Limit;
	public GameObject ForceWall;
	public GameObject Portals;

	[HeaderAttribute("Launchers")]
	public GameObject BoostLauncher;
	public GameObject MissileLauncher;
	public GameObject GuidedMissileLauncher;
	public GameObject LightningLauncher;
	public GameObject AreaExplosionLauncher;
	public GameObject SnowBallLauncher;
	public GameObject BubbleLauncher;
	public GameObject FlightLauncher;
	public GameObject HookLauncher;
	public GameObject FlowerLauncher;
	public GameObject OilLauncher;
	public GameObject BombLauncher;

	[HeaderAttribute("Projectile")]
	public GameObject MissileProjectile;
	public GameObject GuidedMissileProjectile;
	public GameObject AreaExplosionEffect;
	public GameObject SnowBallProjectile;
	public GameObject BubbleProjectile;
	public GameObject HookProjectile;
	public GameObject OilProjectile;
	public GameObject BombProjectile;

	[HeaderAttribute("Materials")]
	public Material trackPreview;
	public Material trackBlocked;
	public Material trackSelected;
	public Material trackMaterial;
	public Material trackCulling;
	public Material kartBody;

	[HeaderAttribute("PhysicMaterials")]
	public PhysicMaterial frictionLess;
	public PhysicMaterial frictionSome;

	[HeaderAttribute("Kart Status")]
	public KartInputStatus kartDebugStats1;
	public KartInputStatus kartDebugStats2;
	public KartInputStatus kartDebugStats3;
	public KartInputStatus kartDebugStats4;
	public KartInputStatus kartDebugStats5;

	[HeaderAttribute("UI")]
	public GameObject segmentButton;
	public GameObject trackListElement;
	public GameObject scenaryListElement;
	public GameObject objectListElement;
	public GameObject groupHUBElement;
	public GameObject buttonsHUBElement;
	public GameObject trackHUBElement;
	public GameObject trackPlayerElementRecord;
	public GameObject itemGridElement;
	public GameObject ItemCategoryButton;
	public GameObject PartIconDrag;
	public GameObject ColorIconDrag;
	public GameObject ChestIconDrag;
	public GameObject friendTabElement;
	public GameObject achievementTabElement;
	public GameObject tabFilterElement;
	public GameObject playerProfileTab;
	public GameObject shopCurrencyElement;
	public GameObject shopChestsElement;
	public GameObject carUI3DElement;
	public GameObject roadPartElement;
	public GameObject skinListElement;
	public GameObject pageDotElement;
	public GameObject itemChestGridElement;
	public GameObject worldNameElement;
	public GameObject trackChampionshipElement;
	public GameObject trophyElement;
	public GameObject badgeLeagueElement;
	public GameObject placeLeagueElement;

	[HeaderAttribute("Notices")]
	public GameObject noticeError;

	[HeaderAttribute("Effects")]
	public GameObject cameraEditorCenterEffect;
	/// <summary>
	/// outlineShader is a Shader and kartDustParticles is a Transform, unlike the GameObject
	/// prefabs around them.
	/// </summary>
	public Shader outlineShader;
	public Transform kartDustParticles;

	[HeaderAttribute("OthersPrefabs")]
	public GameObject trackBuilderUI;

	/// <summary>
	/// This header repeats the caption above, so the Inspector shows a second group with the same
	/// title.
	/// </summary>
	[HeaderAttribute("OthersPrefabs")]
	public GameObject prefab1;
	public GameObject prefab2;
	public GameObject prefab3;
}
