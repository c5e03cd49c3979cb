/*
 * Chest slot that shows either an empty state or a chest with its model, name, token count and
 * countdown, and lets the chest be dragged to another slot. SetupChestGridElement stores the drop,
 * click and delete callbacks and fills the slot, optionally replacing the 3D chest model; Update
 * then refreshes the timer labels and fires the ready effect when the countdown reaches zero.
 * Dragging creates an icon copy in CreateChestIconOnDrag, and a drop over a ChestArea collider
 * passes the target slot to the drop callback.
 */
using UnityEngine;

public class ChestGridElement : GridElementBase
{
	[Header("Elements:", order = 1)]
	public Transform m_fullContainer;
	public Transform m_emptyContainer;
	public ChestIconTextures m_chestIconTexture;
	public UILabel m_timerLabel;
	public UILabel m_readyLabel;
	public UILabel m_nameLabel;
	public UILabel m_levelLabel;
	public ParticleSystem m_newChestParticles;
	
	public Transform m_openNowContainer;		// container do "open now"
	public Transform m_openTokenContainer;		// container do "open by token"
	public UILabel m_tokensCounterLabel;
	public UIWidget m_buttonOpenTokenWidget;
	
	public ButtonBase m_buttonRemove;
	public DrapAndDropObject m_dragAndDrop;

	public GameObject m_uiChestRotation;
	public UIChest m_uiChest;
	public Chest m_chest;

	// events
	private OnSelectChest m_onDropChest;
	private OnSelectChest m_onClickChest;
	private OnDeleteChest m_onClickDelete;

	// props
	internal bool m_empty = true;
	internal bool m_timerEnable = false;
	public int m_slotIndex = -1;

	/// <summary>
	/// Setup Element with Chest.
	/// </summary>
	public void SetupChestGridElement(Chest chest, bool createChestModel, bool managerMode, 
		OnSelectChest callbackDrop, OnSelectChest callbackClick, OnDeleteChest callbackDelete) {
		if (m_dragAndDrop != null)
			m_dragAndDrop.enabled = false;

		// salva os callbacks.
		m_onDropChest = callbackDrop;
		m_onClickChest = callbackClick;
		m_onClickDelete = callbackDelete;

		// An empty type string marks an empty slot, and the rest of setup is skipped for it.
		m_empty = chest.type.Length == 0;
		m_chest = chest;

		if (m_fullContainer != null)
			NGUITools.SetActive(m_fullContainer.gameObject, !m_empty);
		if (m_emptyContainer != null)
			NGUITools.SetActive(m_emptyContainer.gameObject, m_empty);

		if (m_empty == false)
		{
			//if we're not using persistant chest in hierarchy
			if (createChestModel)
			{
				// Old children of the rotation node are destroyed before the prefab for the chest
				// type is loaded from Chests/<type>/Chest.
				m_uiChest = null;
				foreach (Transform ch in this.m_uiChestRotation.transform)
				{
					Destroy (ch.gameObject);
				}

				string chestType = chest != null ? chest.type : "T1";
				string chestTheme = chest != null ? chest.theme : string.Empty;
				GameObject prefab = Resources.Load("Chests/" + chestType + "/Chest") as GameObject;
				
				//create the chest
				m_uiChest = NGUITools.AddChild(m_uiChestRotation, prefab).GetComponent<UIChest>();
				g_Misc.SetLayer(m_uiChest.transform, LayerManager.UI_Orthographic);
			}

			// Without createChestModel the existing m_uiChest is reused and must already be
			// assigned.
			m_uiChest.ChangeTheme(chest.theme);

			m_nameLabel.text = chest.GetLocalizedName();
			m_chestIconTexture.SetTextureChest(chest);
			
			NGUITools.SetActive(m_buttonRemove.gameObject, false);
			
			//set the level of kart needed
			m_levelLabel.text = "Level " + PlayerProfile.gameData.info.level;
			m_tokensCounterLabel.text = chest.tokens.ToString();

			// atualiza o widget.
			m_buttonOpenTokenWidget.height = 380;
			NGUITools.UpdateWidgetCollider(m_buttonOpenTokenWidget.gameObject);

			// A chest already at zero or less is marked ready at once; otherwise Update later
			// catches the countdown reaching zero.
			if(m_chest.GetRemainingSeconds() > 0)
				m_timerEnable = true;
			else
				m_uiChest.ReadyToOpen(null);
		}
	}

	public void SetupChestGridElement()
	{
		m_empty = true;

		if (m_fullContainer != null)
			NGUITools.SetActive(m_fullContainer.gameObject, !m_empty);
		if (m_emptyContainer != null)
			NGUITools.SetActive(m_emptyContainer.gameObject, m_empty);
	}

	public void PlayNewChestParticles(Chest chest)
	{
		m_newChestParticles.Stop();
		m_newChestParticles.Play();
		// Always rebuilds the model and clears all three callbacks.
		SetupChestGridElement(chest, true, false, null, null, null);
	}

	void Update()
	{
		if(!m_empty)
			SetTimerVisibility();
	}

	public void SetTimerVisibility()
	{
		if(m_timerLabel == null) { return; }

		int seconds = m_chest.GetRemainingSeconds();

		// m_timerEnable makes the ready effect fire once per countdown, on the first Update where
		// seconds is exactly 0.
		if (m_timerEnable && seconds <= 0f && Mathf.Approximately(seconds, 0f))
		{
			m_newChestParticles.Stop();
			m_newChestParticles.Play();
			m_uiChest.ReadyToOpen(null);

			m_timerEnable = false;
		}

		// For an int, these tests mean the timer and token button show while seconds is above 0,
		// the ready label and open-now button at exactly 0, and none of them for a negative value.
		NGUITools.SetActive(m_timerLabel.gameObject, seconds >= 0f && !Mathf.Approximately(seconds, 0f));
		NGUITools.SetActive(m_readyLabel.gameObject, seconds <= 0f && Mathf.Approximately(seconds, 0f));

		NGUITools.SetActive(m_openTokenContainer.gameObject, seconds >= 0f && !Mathf.Approximately(seconds, 0f));
		NGUITools.SetActive(m_openNowContainer.gameObject, seconds <= 0f && Mathf.Approximately(seconds, 0f));

		m_timerLabel.text = g_Misc.GetRemainingTimeString(seconds);
	}


	/// <summary>
	/// Cria a imagem da Chest ao arrastar.
	/// </summary>
	public void CreateChestIconOnDrag()
	{
		// The scroll view stays disabled during the drag and is re-enabled in
		// DestroyChestIconOnDrop.
		if (m_dragScrollView != null)
			m_dragScrollView.enabled = false;

		// cria os itens na lista.
		Transform newT = NGUITools.AddChild(gameObject, PrefabManager.PrefabEntity.ChestIconDrag).transform;

		// set position.
		newT.localPosition = transform.localPosition;
		newT.parent = transform.parent;
		newT.GetComponent<ChestIconTextures>().SetTextureChest(m_chest);
		// A high depth keeps the dragged sprite drawn above lower-depth widgets.
		newT.GetComponent<ChestIconTextures>().m_chestSprite.depth = 100;

		m_dragAndDrop.SetTarget(newT);
	}

	/// <summary>
	/// Destroy Kart Part Icon on drag.
	/// </summary>
	public void DestroyChestIconOnDrop(Collider dropArea)
	{
		if (dropArea.tag == "ChestArea")
		{
			// The slot is found from the drop collider's parents, and only slots with an index of
			// 0 or more are reported.
			ChestGridElement partElement = NGUITools.FindInParents<ChestGridElement>(dropArea.gameObject);

			if (partElement != null && partElement.m_slotIndex >= 0) {
				if (m_onDropChest != null)
				{
					m_onDropChest(partElement, partElement.m_slotIndex);
				}
			}
		}

		// Re-enabling runs for any drop area, including drops outside a chest slot.
		if (m_dragScrollView != null)
			m_dragScrollView.enabled = true;
	}

	/// <summary>
	/// When press slot no Trunk.
	/// </summary>
	public void OnPressSelectSlot()
	{
		// Presses on empty or unindexed slots are ignored.
		if( m_slotIndex >= 0 && !m_empty && m_onClickChest != null)
			m_onClickChest(this, this.m_slotIndex);
	}

	/// <summary>
	/// Call de Delegate OnDeleteChest
	/// </summary>
	public void OnPressDeleteChest()
	{
		if( m_onClickDelete != null)
			m_onClickDelete(this.m_slotIndex);
	}
}
