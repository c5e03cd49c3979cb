/*
 * Drives the cauldron panel: the chosen target item, the items added to the cauldron and an
 * animated magic bar. Each action changes the garage state locally first, shows a loading modal,
 * then sends a UseCauldron request. Error callbacks either restore the previous target or keep the
 * pending flags set, so the change can be sent again. Update polls the flags every frame to toggle
 * buttons and labels. It also steps the bar toward m_magicBar_tgt, which AddToCauldron raises,
 * while UpdateMagicBar snaps the shown and target values together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScreenCauldron : MonoBehaviour
{
	[Header("Elements")]
	public ItemCauldronGridElement m_curItem;
	public UIButton m_emptyButton;
	public UIButton m_improveButton;
	public UILabel m_totalLevelsLabel;

	public UILabel m_cauldron_label;
	public Transform m_magicBar_container;
	public UILabel m_magicBar_label;
	public UISprite m_magicBar_fill;
	/// <summary>
	/// m_magicBar_value is the float position being animated, m_magicBar_cur is its truncated value
	/// shown on the bar, and m_magicBar_tgt is where the animation is heading.
	/// </summary>
	private float m_magicBar_value;
	private int m_magicBar_tgt;
	private int m_magicBar_cur;
	private int m_magicBar_total;
	private int m_totalLevelUps;
	/// <summary>
	/// True while items added locally are not yet confirmed by the server; SaveCauldron only sends
	/// a request when this is set.
	/// </summary>
	private bool m_saveCauldron;
	private bool m_hasItemsInCauldron;

	public void SetupCauldron()
	{
		m_hasItemsInCauldron = PlayerProfile.gameData.garage.HasItemsInCauldron();

		UpdateMagicBar();

		// Restored with sendToServer false, because the target comes from the saved garage state
		// and needs no request.
		if (PlayerProfile.gameData.garage.cauldron.IsTargetFull())
		{
			if (PlayerProfile.gameData.garage.cauldron.targetItemType == "Color")
			{
				SetTargetItem(null, PlayerProfile.gameData.garage.GetColorById(PlayerProfile.gameData.garage.cauldron.targetItemId), false);
			}
			else
			{
				SetTargetItem(PlayerProfile.gameData.garage.GetPartById(PlayerProfile.gameData.garage.cauldron.targetItemId), null, false);
			}
		}
		else
		{
			SetTargetItem(null, null);
		}
	}

	/// <summary>
	/// Reloads the magic totals and sets the shown and target values equal, so the bar jumps to its
	/// new value with no animation.
	/// </summary>
	private void UpdateMagicBar()
	{
		PlayerProfile.gameData.garage.GetCauldronMagic(out m_totalLevelUps, out m_magicBar_cur, out m_magicBar_total);

		m_magicBar_value = m_magicBar_cur;
		m_magicBar_tgt = m_magicBar_cur;

		// With no total, the bar is drawn full and only the current points are shown; otherwise 30
		// of 120, for example, fills a quarter of the bar.
		if (m_magicBar_total > 0)
		{
			m_magicBar_fill.fillAmount = ((float)m_magicBar_cur) / ((float)m_magicBar_total);
			m_magicBar_label.text = string.Format("{0} / {1}", g_Misc.PointsToString(m_magicBar_cur), g_Misc.PointsToString(m_magicBar_total));
		}
		else
		{
			m_magicBar_fill.fillAmount = 1;
			m_magicBar_label.text = g_Misc.PointsToString(m_magicBar_cur);
		}
	}

	/// <summary>
	/// Each toggle only writes when the widget's state differs from the flags, then the bar is
	/// animated.
	/// </summary>
	private void Update()
	{
		// Buttons
		if (!m_emptyButton.gameObject.activeSelf && m_hasItemsInCauldron)
		{
			m_emptyButton.gameObject.SetActive(true);
		}
		else if (m_emptyButton.gameObject.activeSelf && !m_hasItemsInCauldron)
		{
			m_emptyButton.gameObject.SetActive(false);
		}

		// Magic bar
		if (!m_cauldron_label.gameObject.activeSelf && m_magicBar_total > 0)
		{
			m_cauldron_label.gameObject.SetActive(true);
		}
		else if (m_cauldron_label.gameObject.activeSelf && m_magicBar_total == 0)
		{
			m_cauldron_label.gameObject.SetActive(false);
		}

		// Level ups
		if (!m_totalLevelsLabel.gameObject.activeSelf && m_totalLevelUps > 0)
		{
			m_totalLevelsLabel.gameObject.SetActive(true);
		}
		else if (m_totalLevelsLabel.gameObject.activeSelf && m_totalLevelUps == 0)
		{
			m_totalLevelsLabel.gameObject.SetActive(false);
		}

		m_totalLevelsLabel.text = String.Format(Localization.Get("Cauldron_LevelUpsLabel"), m_totalLevelUps);
		if (!m_improveButton.isEnabled && m_totalLevelUps > 0)
		{
			m_improveButton.isEnabled = true;
		}
		else if (m_improveButton.isEnabled && m_totalLevelUps == 0)
		{
			m_improveButton.isEnabled = false;
		}

		// The bar container stays visible while anything is in the cauldron or any magic is held.
		if (!m_magicBar_container.gameObject.activeSelf && (m_hasItemsInCauldron || m_magicBar_cur > 0 || m_magicBar_total > 0))
		{
			m_magicBar_container.gameObject.SetActive(true);
		}
		else if (m_magicBar_container.gameObject.activeSelf && !m_hasItemsInCauldron && m_magicBar_cur == 0 && m_magicBar_total == 0)
		{
			m_magicBar_container.gameObject.SetActive(false);
		}

		// InterpolPoints moves the float value toward the target and the result is truncated for
		// display; the animation stops once the truncated value reaches the target.
		if (m_magicBar_cur != m_magicBar_tgt)
		{
			m_magicBar_value = g_Misc.InterpolPoints(m_magicBar_value, (float)m_magicBar_tgt, 8.0f, Time.deltaTime, 1.0f);
			m_magicBar_cur = (int)m_magicBar_value;

			if (m_magicBar_total > 0)
			{
				m_magicBar_fill.fillAmount = ((float)m_magicBar_cur) / ((float)m_magicBar_total);
				m_magicBar_label.text = string.Format("{0} / {1}", g_Misc.PointsToString(m_magicBar_cur), g_Misc.PointsToString(m_magicBar_total));
			}
			else
			{
				m_magicBar_fill.fillAmount = 1;
				m_magicBar_label.text = g_Misc.PointsToString(m_magicBar_cur);
			}
		}
	}

    #region Cauldron

	/// <summary>
	/// Returns false and sends nothing for an id of "0" or when both arguments are null; the null
	/// case also clears the shown item. Otherwise it sets the target locally, refreshes the bar and
	/// returns true without waiting for the server reply.
	/// </summary>
	public bool SetTargetItem(KartPartStats part, KartColor color, bool sendToServer = true)
	{
		List<KartPartStats> lPart = new List<KartPartStats>();
		List<KartColor> lColor = new List<KartColor>();
		// The previous target is read before it is overwritten, so the error callback can put it
		// back.
		bool prevFull = PlayerProfile.gameData.garage.cauldron.IsTargetFull();
		var prevType = PlayerProfile.gameData.garage.cauldron.targetItemType;
		var prevId = PlayerProfile.gameData.garage.cauldron.targetItemId;

		if (part != null)
		{
			if (part.id == "0")
			{
				return false;
			}
			lPart.Add(part);
			m_curItem.SetupItemCauldronGridElement(part);
			PlayerProfile.gameData.garage.AddToCauldronTarget(part);
			UpdateMagicBar();
		}
		else if (color != null)
		{
			if (color.id == "0")
			{
				return false;
			}
			lColor.Add(color);
			m_curItem.SetupItemCauldronGridElement(color);
			PlayerProfile.gameData.garage.AddToCauldronTarget(color);
			UpdateMagicBar();
		}
		else
		{
			m_curItem.SetupItemCauldronGridElement();
			return false;
		}

		if (sendToServer)
		{
			ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f, false);
			ManagerNetwork.instance.UseCauldron
			(
				ManagerNetwork.CauldronOpMode.SetTarget,
				lPart,
				lColor,
				delegate (MsgReturnPlayerUseCauldron result)
				{
					ScreenLoadingModal.instance.HideLoadingModal(false);
				},
				delegate (string error)
				{
					ScreenLoadingModal.instance.HideLoadingModal(false);
					// If there was no earlier target, a failed request leaves the cauldron with no
					// target.
					if (prevFull)
					{
						RestoreTargetItem(prevType, prevId);
					}
					else
					{
						PlayerProfile.gameData.garage.ResetCauldronTarget();
						m_curItem.SetupItemCauldronGridElement();
						UpdateMagicBar();
					}
				}
			);
		}

        return true;
    }


	// Puts back, locally only, the target the server still holds after a refused change
	void RestoreTargetItem(string itemType, string itemId)
	{
		if (itemType == "Color")
		{
			SetTargetItem(null, PlayerProfile.gameData.garage.GetColorById(itemId), false);
		}
		else
		{
			SetTargetItem(PlayerProfile.gameData.garage.GetPartById(itemId), null, false);
		}
	}

	public bool AddToCauldron(KartPartStats part, KartColor color)
	{
		if (part != null)
		{
			if (part.id == "0")
			{
				return false;
			}
			// The current target item cannot also be added to the cauldron.
			if (PlayerProfile.gameData.garage.IsInCauldronTarget(part))
			{
				return false;
			}
			PlayerProfile.gameData.garage.AddToCauldron(part);
			m_saveCauldron = true;
			m_hasItemsInCauldron = true;
		}
		else if (color != null)
		{
			if (color.id == "0")
			{
				return false;
			}
			if (PlayerProfile.gameData.garage.IsInCauldronTarget(color))
			{
				return false;
			}
			PlayerProfile.gameData.garage.AddToCauldron(color);
			m_saveCauldron = true;
			m_hasItemsInCauldron = true;
		}
		else
		{
			return false;
		}

		// Starting from the shown value and moving only the target makes Update animate the bar;
		// at 40 with new magic of 70, for example, the bar climbs from 40 to 70.
		m_magicBar_value = m_magicBar_cur;
		PlayerProfile.gameData.garage.GetCauldronMagic(out m_totalLevelUps, out m_magicBar_tgt, out m_magicBar_total);

		return true;
	}

	public void EmptyCauldron()
	{
		PlayerProfile.gameData.garage.ClearCauldron();
		UpdateMagicBar();

		ScreenGarage.instance.RefreshItems();

		ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f, false);
		// Both callbacks clear the flags, so the local empty stands whether the request succeeds
		// or fails.
		ManagerNetwork.instance.UseCauldron
		(
			ManagerNetwork.CauldronOpMode.Reset,
			new List<KartPartStats>(),
			new List<KartColor>(),
			delegate (MsgReturnPlayerUseCauldron result)
			{
				m_saveCauldron = false;
				m_hasItemsInCauldron = false;
				ScreenLoadingModal.instance.HideLoadingModal(false);
			},
			delegate (string error)
			{
				m_saveCauldron = false;
				m_hasItemsInCauldron = false;
				ScreenLoadingModal.instance.HideLoadingModal(false);
			}
		);
	}

	public void SaveCauldron()
	{
		// With nothing pending no request is sent; on error the flag stays true, so a later call
		// sends the cauldron contents again.
		if (!m_saveCauldron) return;

		ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f, false);
		ManagerNetwork.instance.UseCauldron
		(
			ManagerNetwork.CauldronOpMode.AddItems,
			PlayerProfile.gameData.garage.GetPartsInCauldron(),
			PlayerProfile.gameData.garage.GetColorsInCauldron(),
			delegate (MsgReturnPlayerUseCauldron result)
			{
				m_saveCauldron = false;
				ScreenLoadingModal.instance.HideLoadingModal(false);
			},
			delegate (string error)
			{
				m_saveCauldron = true;
				ScreenLoadingModal.instance.HideLoadingModal(false);
			}
		);
	}

	public void OnPressButtonForge()
	{
		// Cleared before the request; the error callback sets both flags back so the items can be
		// forged or saved again.
		m_saveCauldron = false;

		// Captured up front, because the success callback counts and logs these same parts after
		// the garage cauldron has been used.
		List<KartPartStats> lPart = PlayerProfile.gameData.garage.GetPartsInCauldron();
		List<KartColor> lColor = PlayerProfile.gameData.garage.GetColorsInCauldron();

		ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f, false);
		ManagerNetwork.instance.UseCauldron
		(
			ManagerNetwork.CauldronOpMode.Activate,
			lPart,
			lColor,
			delegate (MsgReturnPlayerUseCauldron resultActivate)
			{
				// The new item is added to the garage before the chest screen shows it.
				if (resultActivate.ItemType == "Part" && resultActivate.NewPart != null)
				{
					PlayerProfile.gameData.garage.SetItem(resultActivate.NewPart, null);
				}
				else if (resultActivate.ItemType == "Color" && resultActivate.NewColor != null)
				{
					PlayerProfile.gameData.garage.SetItem(null, resultActivate.NewColor);
				}

				NewItemData newItem = new NewItemData(resultActivate.ItemType, resultActivate.NewPart, resultActivate.NewColor);
				ScreenOpenChest.instance.SetupOpenChest(null, 0, new List<NewItemData>() { newItem }, string.Empty, false);

				PlayerProfile.gameData.garage.UseCauldron();
				// The remaining magic comes from the server reply and is set before the bar is
				// redrawn.
				PlayerProfile.gameData.garage.cauldron.magicLeft = resultActivate.MagicLeft;
				UpdateMagicBar();

				m_saveCauldron = false;
				m_hasItemsInCauldron = false;
				ScreenLoadingModal.instance.HideLoadingModal(false);

				if (resultActivate.ItemType == "Part") ManagerAnalytics.LogPieceUpgradedFromCauldron(resultActivate.NewPart.GetRarity(), resultActivate.NewPart, lPart.Count);
				// The foreach below belongs to this if, so per-part logging runs only when a new
				// part came back.
				if (resultActivate.NewPart != null)
				foreach (var newItemData in lPart)
				{
					ManagerAnalytics.LogPieceUsedAtCauldron(newItemData.GetRarity(), resultActivate.NewPart.GetRarity().ToString(), resultActivate.NewPart.car, 1);		//last parameter, used amount is always 1
				}
			}, 
			delegate (string error)
			{
				m_saveCauldron = true;
				m_hasItemsInCauldron = true;
				ScreenLoadingModal.instance.HideLoadingModal(false);
			}
		);
	}

	public void OnPressRemoveItem()
	{
		var prevType = PlayerProfile.gameData.garage.cauldron.targetItemType;
		var prevId = PlayerProfile.gameData.garage.cauldron.targetItemId;
		// The target is cleared locally first and then sent as an empty SetTarget; on failure the
		// saved type and id are restored.
		PlayerProfile.gameData.garage.ResetCauldronTarget();
		m_curItem.SetupItemCauldronGridElement();

		UpdateMagicBar();

		ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f, false);
		ManagerNetwork.instance.UseCauldron
		(
			ManagerNetwork.CauldronOpMode.SetTarget,
			new List<KartPartStats>(),
			new List<KartColor>(),
			delegate (MsgReturnPlayerUseCauldron result)
			{
				ScreenLoadingModal.instance.HideLoadingModal(false);
			}, 
			delegate (string error)
			{
				ScreenLoadingModal.instance.HideLoadingModal(false);
				RestoreTargetItem(prevType, prevId);
			}
		);
	}

	public void OnPressEmptyCauldron()
	{
		EmptyCauldron();
	}

	#endregion
}
