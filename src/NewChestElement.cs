/*
 * Shows one chest slot. It sets the localized name, replaces the container's children with a chest
 * prefab loaded from Resources by chest type, and applies the chest theme. The remove button
 * appears only in full-slots mode, and a delete press is forwarded to the stored callback.
 */
using UnityEngine;

public class NewChestElement : GridElementBase
{
	#region INSPECTOR VARIABLES

	[Header("Elements:", order = 1)]
	public Transform m_uiChestContainer;
	public UIChest m_uiChest;
	public Transform m_nameContainer;
	public UILabel m_nameLabel;
	public UILabel m_levelLabel;
	public ButtonBase m_buttonRemove;

	#endregion

	#region PRIVATE VARIABLES

	internal Chest m_chest = null;
	
	private OnDeleteChest m_onClickDelete = null;

	#endregion

	#region PUBLIC METHODS

	public void SetupNewChest(Chest chest, bool fullSlotsMode, OnDeleteChest callbackDelete)
	{
		m_onClickDelete = callbackDelete;

		m_chest = chest;
		m_nameLabel.text = ((chest != null) ? chest.GetLocalizedName() : string.Empty);

		NGUITools.SetActive(m_nameContainer.gameObject, true);

		// Clear grid
		foreach (Transform child in m_uiChestContainer.transform)
		{
			Destroy(child.gameObject);
		}

		// A null chest falls back to type T1, an empty theme and an empty name.
		string type = ((chest != null) ? chest.type : "T1");
		string theme = ((chest != null) ? chest.theme : string.Empty);

		GameObject asset = Resources.Load("Chests/" + type + "/Chest") as GameObject;
		m_uiChest = NGUITools.AddChild(m_uiChestContainer.gameObject, asset).GetComponent<UIChest>();
		g_Misc.SetLayer(m_uiChest.transform, LayerManager.UI_Orthographic);
		m_uiChest.ChangeTheme(theme);

		NGUITools.SetActive(m_buttonRemove.gameObject, fullSlotsMode);
	}

	/// <summary>
	/// Hides the name and the remove button; the next SetupNewChest shows the name again.
	/// </summary>
	public void HideElements()
	{
		NGUITools.SetActive(m_nameContainer.gameObject, false);
		NGUITools.SetActive(m_buttonRemove.gameObject, false);
	}

	public void OnPressDeleteChest()
	{
		if(m_onClickDelete != null)
		{
			// Always passes -1 rather than a slot index.
			m_onClickDelete(-1);
		}
	}

	#endregion
}
