/*
 * Pushes its PrefabEntity into the static PrefabManager on Awake and Start, and again whenever
 * that value is null; Awake also turns off vSync so that the 60 fps target applies.
 */
using UnityEngine;
[ExecuteInEditMode]
public class PrefabContainer : MonoBehaviour
{
	public PrefabEntity PrefabEntity;

	private void Awake()
	{
		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 60;
		LoadPrefabs();
	}

	private void Start()
	{
		LoadPrefabs();
	}

	private void Update()
	{
		if (PrefabManager.PrefabEntity == null)
		{
			LoadPrefabs();
		}
	}

	private void LoadPrefabs()
	{
		PrefabManager.PrefabEntity = PrefabEntity;
	}
}
