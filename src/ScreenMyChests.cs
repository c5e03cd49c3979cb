/*
 * Drives the chest-slots screen. It either shows the player's chest grid or moves a new chest into
 * a slot. SetupMyChests(chest, slot) stores the chest and its target slot, then navigates here.
 * ScreenEnable rebuilds the view and picks a state, and EnterMyChestState with Update runs the
 * flow: AnimChest flies the chest along a per-slot point path, AddChestToSlot stores it locally or
 * on the server, AnimGrid slides the grid back, and TapToContinue waits for a tap to return home.
 * When every slot is full, an existing chest or the new one must be discarded first.
 */
using UnityEngine;
using System.Collections.Generic;
using FullSerializer;

/// <summary>
/// States of the screen's flow. EnterMyChestState runs the entry actions of each, while NewChest is
/// only set by SetupMyChests and has no entry case.
/// </summary>
public enum MyChestsState
{
	Null,
	NewChest,
	FullSlots,
	AnimChest,
	AnimGrid,
	TapToContinue,
}

public class ScreenMyChests : ScreenMain
{
	public static ScreenMyChests instance { get; private set; }

	/// <summary>
	/// OnEnable shows the back button only in Null, and SetupMyChests() keeps TapToContinue when no
	/// new chest is present.
	/// </summary>
	internal MyChestsState m_state;
	[Header("Elements:", order = 1)]
	public NewChestElement m_newChestElement;
	public Transform m_chestsContainer;
	public ChestGridElement[] m_chestsSlots;
	public UILabel m_tapToContinueLabel;
	/// <summary>
	/// Point paths for the flying chest, one per target slot: array 1 for slot 0, 2 for slot 1, 3
	/// for slot 2 and 4 for any other target.
	/// </summary>
	public Transform[] m_animPointsHelper1;
	public Transform[] m_animPointsHelper2;
	public Transform[] m_animPointsHelper3;
	public Transform[] m_animPointsHelper4;
	/// <summary>
	/// Path currently animated, reassigned from the four arrays above on each AnimChest entry.
	/// </summary>
	public Transform[] m_animPointsHelper;
	public UIWidget[] m_paths;
	public UIButton m_buttonBack;

	/// <summary>
	/// Chest being placed; ScreenDisable keeps it only while m_newChestPending is true.
	/// </summary>
	private Chest m_newChest;
	/// <summary>
	/// Progress along m_animPointsHelper, 0 at the first point and 1 at the last, increased by
	/// frame time so the flight takes about one second.
	/// </summary>
	private float m_newChestAnimAmount;
	private bool m_isNewChestAnim = false;
	private bool m_isGridAnim = false;
	/// <summary>
	/// True from the first setup of a new chest until it is placed or discarded; a re-entry with it
	/// set animates straight into the first empty slot.
	/// </summary>
	private bool m_newChestPending = false;
	/// <summary>
	/// Slot the new chest flies into. A value of -1 means none, which SetupMyChests() treats as all
	/// slots full; AnimGrid sets it back to -1 after placement.
	/// </summary>
	private int m_newChestSlotTarget = -1;
	/// <summary>
	/// Set only on entering FullSlots. It makes DeleteChest act and makes AddChestToSlot store the
	/// chest through the server instead of locally.
	/// </summary>
	private bool m_needSaveChestServer = false;
	/// <summary>
	/// Grid Y when no new chest is shown; m_managerGridPosY is used while one is, and AnimGrid
	/// eases from there back to this value.
	/// </summary>
	public float m_normalGridPosY = -166f ;
	public float m_managerGridPosY = -550f ;
	/// <summary>
	/// Wait in seconds before each animation starts, reset to 0.5 on entering AnimChest and
	/// AnimGrid.
	/// </summary>
	private float m_myChestAnimDelay = 0.5f;

	//////////////////////////////////////////////////
	/// INIT
	//////////////////////////////////////////////////
	public override void InitScreen()
	{
		// The blocker click is wired once here, so a tap in TapToContinue state leaves the screen.
		instance = this;

		m_blockerWidget.onButtonClick += TapToContinue;
	}

	/// <summary>
	/// Entry point for showing a new chest; a negative target slot means no slot is free. Also
	/// resets the server-save flag, so placement defaults to local.
	/// </summary>
	public void SetupMyChests(Chest newChest, int newChestSlotTarget)
	{
		m_needSaveChestServer = false;
		m_newChest = newChest;
		m_newChestSlotTarget = newChestSlotTarget;
		m_state = MyChestsState.NewChest;

		ScreenManager.NextScreen(typeof(ScreenMyChests));
	}

	public void SetupMyChests()
	{
		// Label and blocker start hidden; only the TapToContinue state shows them again.
		NGUITools.SetActive(m_tapToContinueLabel.gameObject, false);
		NGUITools.SetActive(m_blockerWidget.gameObject, false);

		if (m_newChest != null)
		{
			// setup new chest
			if (!m_newChestPending)
			{
				m_newChest.RefreshTimers();
				m_newChestElement.SetupNewChest(m_newChest, m_newChestSlotTarget < 0, DeleteNewChest);
				m_newChestPending = true;

				// animate new chest
				if (m_newChestSlotTarget > -1)
				{
					EnterMyChestState(MyChestsState.AnimChest);
				}
				// chest slots were full - must trash one first
				else
				{
					EnterMyChestState(MyChestsState.FullSlots);
				}
			}
			// re-enter screen (after deletion or new placement)
			else
			{
				// A chest pending from an earlier visit goes to the first empty slot reported by
				// the slot data.
				m_newChestSlotTarget = PlayerProfile.gameData.slots.GetFirstEmptySlot();
				EnterMyChestState(MyChestsState.AnimChest);
			}
		}
		else if (m_state == MyChestsState.TapToContinue)
		{
			EnterMyChestState(MyChestsState.TapToContinue);
		}
		else
		{
			EnterMyChestState(MyChestsState.Null);
		}

		// Grid sits at m_managerGridPosY while a new chest is on screen, otherwise at
		// m_normalGridPosY.
		m_chestsContainer.localPosition = new Vector3(m_chestsContainer.localPosition.x, m_newChest == null ? m_normalGridPosY : m_managerGridPosY, m_chestsContainer.localPosition.z);

		NGUITools.SetActive(m_newChestElement.gameObject, m_newChest != null);

		// grid (all chests)
		for(int i = 0 ; i < m_chestsSlots.Length ; i++)
		{
			// The target slot is drawn empty so the chest can land there; the others show their
			// stored chest with the pending flag and the open and delete callbacks.
			if (m_newChestSlotTarget == i)
			{
				m_chestsSlots[i].SetupChestGridElement();
			}
			else
			{
				m_chestsSlots[i].SetupChestGridElement(PlayerProfile.gameData.slots.chests[i], true, m_newChestPending, null, OnPressSlotChest, DeleteChest);
			}
		}

		// Highlight always points at slot 0's open container, whichever slot is ready, while the
		// ChestsOpen step is unchecked.
		if(PlayerProfile.gameData.slots.GetReadySlotChests() > 0 && !ManagerTutorial.instance.IsTutorialStepChecked(TutorialSteps.ChestsOpen))
		{
			ManagerTutorial.instance.ShowTutorialHighlight(m_chestsSlots[0].m_openNowContainer, new Vector3(5,6,1), true, Vector3.zero, new Vector3(0,0.08f,0), Localization.Get("Tutorial_ChestsOpen"));
		}
		else
		{
			ManagerTutorial.instance.HideHighlight();
		}
	}

	//////////////////////////////////////////////////
	/// UPDATES
	//////////////////////////////////////////////////
	internal override void ScreenEnable()
	{
		base.ScreenEnable();

		// The whole view is rebuilt on every enable from the stored fields.
		SetupMyChests();
	}

	internal override void ScreenDisable()
	{
		base.ScreenDisable();

		ScreenBackground.instance.HideBackground();
		ScreenTopBar.instance.HideBar();

		// A placed or discarded chest is forgotten here; a pending one survives, so returning to
		// the screen resumes placing it.
		if (!m_newChestPending)
		{
			m_newChest = null;
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		ScreenBackground.instance.SetupScreen(FlagTransition.BackgroundColors.Purple);
		// Back button appears only in the idle Null state, so it is hidden during a placement
		// flow.
		m_buttonBack.gameObject.SetActive(m_state == MyChestsState.Null);
		ScreenTopBar.instance.SetupTopBar(TopBarMode.OnlyCurrency, TopBarState.HUB, false);
	}

	void Update()
	{
		float dt = Time.deltaTime;

		if (m_state == MyChestsState.AnimChest)
		{
			if (m_isNewChestAnim)
			{
				// Each animation first waits m_myChestAnimDelay seconds, skipping the rest of
				// Update until it runs out.
				if (m_myChestAnimDelay >= 0)
				{
					m_myChestAnimDelay -= dt;
					return;
				}
				// Maps global progress onto one segment. With 4 points and amount 0.5: nextIndex =
				// floor(0.5*3) = 1, the end index is 2, and lerpAmount = (0.5 - 1/3)*3 = 0.5,
				// halfway between points 1 and 2.
				int totalPoints = m_animPointsHelper.Length;
				int nextIndex = Mathf.FloorToInt((m_newChestAnimAmount * (totalPoints - 1)));
				int nextIndexClamp1 = Mathf.Min(nextIndex + 1, totalPoints - 1);
				float lerpAmount = (m_newChestAnimAmount - nextIndex * (1.0f / (totalPoints-1))) * (totalPoints - 1);
				m_newChestElement.m_uiChestContainer.localPosition = Vector3.Lerp(m_animPointsHelper[nextIndex].localPosition, m_animPointsHelper[nextIndexClamp1].localPosition, lerpAmount);
				
				m_newChestAnimAmount += Time.deltaTime;

				// On arrival the element is hidden and reset to the path start for its next use,
				// then the chest is committed to the target slot.
				if (m_newChestAnimAmount >= 1f)
				{
					NGUITools.SetActive(m_newChestElement.gameObject, false);
					m_newChestElement.m_uiChestContainer.localPosition = m_animPointsHelper[0].localPosition;
					m_isNewChestAnim = false;

					AddChestToSlot(m_newChestSlotTarget);
				}
			}

		}
		else if (m_state == MyChestsState.AnimGrid)
		{
			if (m_isGridAnim)
			{
				if (m_myChestAnimDelay >= 0)
				{
					m_myChestAnimDelay -= dt;
					return;
				}

				// Moves the grid by dt*8 of the remaining gap each frame, so it approaches
				// m_normalGridPosY exponentially until the 0.01 threshold ends the animation.
				float newY = Mathf.Lerp(m_chestsContainer.localPosition.y, m_normalGridPosY, dt * 8);
				m_chestsContainer.localPosition = new Vector3(m_chestsContainer.localPosition.x, newY, m_chestsContainer.localPosition.z);

				if (Mathf.Abs(m_chestsContainer.localPosition.y - m_normalGridPosY) < 0.01f)
				{
					m_isGridAnim = false;
					EnterMyChestState(MyChestsState.TapToContinue);
				}
			}
		}
	}
	/// <summary>
	/// Sets the state and runs its entry actions. The path widgets are shown on entering FullSlots
	/// and AnimChest and hidden on the other handled states.
	/// </summary>
	void EnterMyChestState(MyChestsState newState)
	{
		m_state = newState;

		// ENTER
		switch (m_state)
		{
		case MyChestsState.Null:
		{
			foreach (UIWidget path in m_paths)
			{
				NGUITools.SetActive(path.gameObject, false);
			}
			break;
		}
		case MyChestsState.FullSlots:
		{
			foreach (UIWidget path in m_paths)
			{
				NGUITools.SetActive(path.gameObject, true);
			}

			// Records that slots were full, which switches deletion and placement to the server
			// path.
			m_needSaveChestServer = true;

			break;
		}
		case MyChestsState.AnimChest:
		{
			// Input stays blocked from here until TapToContinue, or until the error path in
			// AddChestToSlot releases it.
			ScreenBlockInput.instance.SetupBlockInput(true);

			foreach(UIWidget path in m_paths)
			{
				NGUITools.SetActive(path.gameObject, true);
			}

			m_newChestElement.HideElements();

			// Targets above 2, and any negative value, use the fourth path.
			if (m_newChestSlotTarget == 0)
			{
				m_animPointsHelper = m_animPointsHelper1;
			}
			else if (m_newChestSlotTarget == 1)
			{
				m_animPointsHelper = m_animPointsHelper2;
			}
			else if (m_newChestSlotTarget == 2)
			{
				m_animPointsHelper = m_animPointsHelper3;
			}
			else
			{
				m_animPointsHelper = m_animPointsHelper4;
			}

			// Resetting progress and delay makes Update restart the flight from the first point.
			m_newChestAnimAmount = 0f;

			m_myChestAnimDelay = 0.5f;

			m_isNewChestAnim = true;
			break;
		}
		case MyChestsState.AnimGrid:
		{
			foreach(UIWidget path in m_paths)
			{
				NGUITools.SetActive(path.gameObject, false);
			}

			// Redraws every slot from stored data, now including the placed chest, with both flags
			// off.
			for(int i=0; i<m_chestsSlots.Length ; i++)
			{
				m_chestsSlots[i].SetupChestGridElement(PlayerProfile.gameData.slots.chests[i], false, false, null, OnPressSlotChest, DeleteChest);
			}
			// Target is cleared so a later SetupMyChests() does not draw that slot empty.
			m_newChestSlotTarget = -1;

			m_myChestAnimDelay = 0.5f;

			m_isGridAnim = true;

			break;
		}
		case MyChestsState.TapToContinue:
		{
			foreach(UIWidget path in m_paths)
			{
				NGUITools.SetActive(path.gameObject, false);
			}
			
			// Because the blocker click calls TapToContinue, a tap anywhere continues; input
			// blocking is released for it.
			NGUITools.SetActive(m_tapToContinueLabel.gameObject, true);
			NGUITools.SetActive(m_blockerWidget.gameObject, true);
			ScreenBlockInput.instance.SetupBlockInput(false);

			break;
		}
		}		
	}
		
	/// <summary>
	/// Opens a grid-slot chest through the server, charging tokens when useTokens is set. On
	/// success the local profile is updated before ScreenOpenChest shows the rewards; on failure
	/// only an error dialog appears.
	/// </summary>
	void OpenSlotChest (Chest chest, int slotIndex, bool useTokens)
	{
		ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f, false);

		ManagerNetwork.instance.OpenPlayerChest(chest.id, useTokens, (result) =>
		{
			ScreenLoadingModal.instance.HideLoadingModal(false);

			PlayerProfile.gameData.pocket.tickets += result.NewTickets;

			if(useTokens)
			{
				// The cost comes from the local chest data and is logged to analytics as a
				// timed-chest spend.
				PlayerProfile.gameData.pocket.tokens -= chest.tokens;
				ManagerAnalytics.LogTokensSpent(TokenSinkType.TimedChest, chest.tokens, ManagerAnalytics.ChestTypeNameConverter(chest.type));
			}

			PlayerProfile.gameData.slots.EmptySlot(slotIndex);

			// Rewards go to the garage by ItemType: Part entries with a part, Color entries with a
			// color. Other entries are skipped here but still passed to ScreenOpenChest.
			if(result.NewItems != null)
			{
				for(int i=0 ; i<result.NewItems.Count ; i++)
				{
					if(result.NewItems[i].ItemType == "Part" && result.NewItems[i].NewPart != null)
					{
						PlayerProfile.gameData.garage.AddNewItems(new KartPartStats[]{ result.NewItems[i].NewPart }, null);
					}
					else if(result.NewItems[i].ItemType == "Color" && result.NewItems[i].NewColor != null)
					{
						PlayerProfile.gameData.garage.AddNewItems(null, new KartColor[]{ result.NewItems[i].NewColor });
					}
				}
			}

			// A non-empty NewCarId adds a kart built from the reward item ids, selected only once
			// the GarageEquip step is checked. Otherwise AskEquipAll == 1 builds a kart on the
			// selected car id that is passed on but not added to the garage.
			KartStatsPlayer newKart = null;
			if(result.NewCarId.Length > 0)
			{
				newKart = new KartStatsPlayer(result.NewCarId, result.GetItemId("Cockpit"), result.GetItemId("Front"), result.GetItemId("Rear"), result.GetItemId("FrontWheel"), result.GetItemId("RearWheel"), result.GetItemId("Spoiler"), result.GetItemId("Color"));
                PlayerProfile.gameData.garage.cars.Add(newKart);

				if(ManagerTutorial.instance.IsTutorialStepChecked(TutorialSteps.GarageEquip))
				{
					PlayerProfile.gameData.garage.selCarId = result.NewCarId;
				}
			}
            else if(result.AskEquipAll == 1)
            {
				newKart = new KartStatsPlayer(PlayerProfile.gameData.garage.selCarId, result.GetItemId("Cockpit"), result.GetItemId("Front"), result.GetItemId("Rear"), result.GetItemId("FrontWheel"), result.GetItemId("RearWheel"), result.GetItemId("Spoiler"), result.GetItemId("Color"));
            }

			// The kart argument stays null when neither a new car nor AskEquipAll applies.
			ScreenOpenChest.instance.SetupOpenChest(chest, result.NewTickets, result.NewItems, result.NewCarId, result.AskEquipAll == 1 ? true : false, newKart);
		}, (error) =>
		{
			ScreenLoadingModal.instance.HideLoadingModal(false);
			// The dialog shows the connection title followed by g_Misc's last error message; its
			// callback does nothing.
			DialogGeneric.SetupDialogGenericStatic(DialogType.Information, string.Empty, Localization.Get("ErrorDialog_Connection_Title") + " " + g_Misc.GetLastErrorMsg(), delegate(bool op)
				{
					return;
				});
		});
	}

	/// <summary>
	/// Same server flow as OpenSlotChest for a chest held in instantChests: it never spends tokens,
	/// and it removes the chest from that list instead of emptying a slot. Being static, it needs
	/// no screen instance.
	/// </summary>
	public static void OpenInstantChest (Chest chest)
	{
		ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f, false);
		
		ManagerNetwork.instance.OpenPlayerChest(chest.id, false, (result) =>
		{
			ScreenLoadingModal.instance.HideLoadingModal(false);
			
			// add tickets
			PlayerProfile.gameData.pocket.tickets += result.NewTickets;
			
			// remove chest
			PlayerProfile.gameData.slots.instantChests.Remove(chest);
			
			if(result.NewItems != null)
			{
				for(int i=0 ; i<result.NewItems.Count ; i++)
				{
					if(result.NewItems[i].ItemType == "Part" && result.NewItems[i].NewPart != null)
					{
						PlayerProfile.gameData.garage.AddNewItems(new KartPartStats[]{ result.NewItems[i].NewPart }, null);
					}
					else if(result.NewItems[i].ItemType == "Color" && result.NewItems[i].NewColor != null)
					{
						PlayerProfile.gameData.garage.AddNewItems(null, new KartColor[]{ result.NewItems[i].NewColor });
					}
				}
			}
			
			KartStatsPlayer newKart = null;
			if(result.NewCarId.Length > 0)
			{
				newKart = new KartStatsPlayer(result.NewCarId, result.GetItemId("Cockpit"), result.GetItemId("Front"), result.GetItemId("Rear"), result.GetItemId("FrontWheel"), result.GetItemId("RearWheel"), result.GetItemId("Spoiler"), result.GetItemId("Color"));
				PlayerProfile.gameData.garage.cars.Add(newKart);
				
				if(ManagerTutorial.instance.IsTutorialStepChecked(TutorialSteps.GarageEquip))
				{
					PlayerProfile.gameData.garage.selCarId = result.NewCarId;
				}
			}
			else if(result.AskEquipAll == 1)
			{
				newKart = new KartStatsPlayer(PlayerProfile.gameData.garage.selCarId, result.GetItemId("Cockpit"), result.GetItemId("Front"), result.GetItemId("Rear"), result.GetItemId("FrontWheel"), result.GetItemId("RearWheel"), result.GetItemId("Spoiler"), result.GetItemId("Color"));
			}
			
			ScreenOpenChest.instance.SetupOpenChest(chest, result.NewTickets, result.NewItems, result.NewCarId, result.AskEquipAll == 1 ? true : false, newKart);
		}, (error) =>
		{
			ScreenLoadingModal.instance.HideLoadingModal(false);
			DialogGeneric.SetupDialogGenericStatic(DialogType.Information, string.Empty, Localization.Get("ErrorDialog_Connection_Title") + " " + g_Misc.GetLastErrorMsg(), delegate(bool op)
			{
				return;
			});
		});
	}
	
	/// <summary>
	/// Does nothing unless FullSlots set m_needSaveChestServer, so grid chests can only be
	/// discarded to make room for the new one. After confirmation the freed slot is cleared and the
	/// new chest flies to the first empty slot.
	/// </summary>
	void DeleteChest (int slotIndex)
	{
		DialogGeneric.SetupDialogGenericStatic(DialogType.Confirmation, string.Empty, Localization.Get("Chests_Discard"), delegate(bool op)
		{
			if(op && m_needSaveChestServer)
			{
				PlayerProfile.gameData.slots.EmptySlot(slotIndex);
				m_chestsSlots[slotIndex].SetupChestGridElement();
				
				m_newChestSlotTarget = PlayerProfile.gameData.slots.GetFirstEmptySlot();
				EnterMyChestState(MyChestsState.AnimChest);
			}
		});
	}
		
	/// <summary>
	/// Discards the new chest after confirmation. It stops being pending, so the next disable
	/// forgets it, and AnimGrid slides the grid back before the tap prompt.
	/// </summary>
	void DeleteNewChest (int slotIndex)
	{
		DialogGeneric.SetupDialogGenericStatic(DialogType.Confirmation, string.Empty, Localization.Get("Chests_Discard"), delegate(bool op)
		{
			if(op)
			{
				m_newChestPending = false;
				NGUITools.SetActive(m_newChestElement.gameObject, false);
				EnterMyChestState(MyChestsState.AnimGrid);
			}
		});
	}
	
	/// <summary>
	/// Commits the flown chest to slotIndex. After a full-slots discard, the server gets the slot
	/// as a 1-based number and its chest list replaces the local one; otherwise the chest is added
	/// locally.
	/// </summary>
	void AddChestToSlot (int slotIndex)
	{
		m_newChestPending = false;
		
		if(m_needSaveChestServer)
		{
			ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f, false);
			ManagerNetwork.instance.ManagePlayerChests(slotIndex+1, (slots) =>
			{
				PlayerProfile.gameData.slots.chests = slots.chests;
				PlayerProfile.gameData.slots.RefreshTimers();
				m_chestsSlots[slotIndex].PlayNewChestParticles(m_newChest);
				ScreenLoadingModal.instance.HideLoadingModal(false);

                EnterMyChestState(MyChestsState.AnimGrid);
			}, (error) =>
			{
				ScreenLoadingModal.instance.HideLoadingModal(false);
				// On failure the chest is pending again and the full-slots view returns with input
				// unblocked, so discarding another chest retries the placement.
				m_newChestPending = true;
				NGUITools.SetActive(m_newChestElement.gameObject, true);
				m_newChestElement.SetupNewChest(m_newChest, true, DeleteNewChest);
				EnterMyChestState(MyChestsState.FullSlots);
				ScreenBlockInput.instance.SetupBlockInput(false);
				DialogGeneric.SetupDialogGenericStatic(DialogType.Information, string.Empty, Localization.Get("ErrorDialog_Connection_Title") + " " + g_Misc.GetLastErrorMsg(), delegate(bool op)
				{
					return;
				});
			});

		}
		else
		{
			PlayerProfile.gameData.slots.AddChestToSlot(m_newChest, slotIndex);
			m_chestsSlots[slotIndex].PlayNewChestParticles(m_newChest);
			EnterMyChestState(MyChestsState.AnimGrid);
		}
		
	}
	
	/// <summary>
	/// Resets to Null before leaving, so the next visit starts idle.
	/// </summary>
	public void TapToContinue ()
	{
		EnterMyChestState(MyChestsState.Null);
		ScreenGameModeBar.instance.BackToHome();
	}
	
	/// <summary>
	/// Ready chests open for free. Others ask to spend the chest's tokens, opening only if the
	/// pocket holds at least that many and sending the player to the token store otherwise.
	/// </summary>
	public void OnPressSlotChest (ChestGridElement item, int slotIndex)
	{
		if(PlayerProfile.gameData.slots.IsReadyChestOnSlot(slotIndex))
		{
			OpenSlotChest(item.m_chest, slotIndex, false);
		}
		else
		{
			DialogGeneric.SetupDialogGenericStatic(DialogType.Confirmation, string.Empty, string.Format(Localization.Get("Chests_OpenToken"), item.m_chest.tokens), delegate(bool op)
			{
				if(op)
				{
					if(PlayerProfile.gameData.pocket.tokens >= item.m_chest.tokens)
					{
						OpenSlotChest(item.m_chest, slotIndex, true);
					}
					else
					{
						ScreenStore.instance.SetupStore(ShopCurrencyType.Tokens, TokenSinkType.TimedChest);
					}
				}
			});
		}
	}
		
	public void OnPressButtonBack ()
	{
		if (!m_uiWindow.IsInteractable)
		{
			return;
		}

		// A pending chest needs confirmation because confirming discards it; cancelling keeps the
		// player on this screen.
		if (m_newChest != null && m_newChestPending)
		{
			DialogGeneric.SetupDialogGenericStatic(DialogType.Confirmation, string.Empty, Localization.Get("Chests_Discard"), delegate(bool op)
			{
				if(op)
				{
					m_newChestPending = false;
					NGUITools.SetActive(m_newChestElement.gameObject, false);
					ScreenGameModeBar.instance.BackToHome();
				}
			});
		}
		else
		{
			ScreenGameModeBar.instance.BackToHome();
		}
	}
}
