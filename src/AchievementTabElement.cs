/*
 * Grid row that shows one achievement and lets the player collect its XP.
 * SetupAchievementTabElement stores the achievement and applies its status through SetState, which
 * greys locked rows and shows or hides parts of the collect button. OnPressCollectXp moves an
 * UnlockNow row to Unlocked. UpdateData forwards Achievement payloads to setup and ignores any
 * other type.
 */
using UnityEngine;

public class AchievementTabElement : GridElementBase
{
    [Header("Elements:", order = 1)]
    public UISprite     m_background;
    public UILabel      m_description;
    public UISprite     m_medalSprite;

    public ButtonCollectXp m_collecXpButton;

    internal Achievement    m_achievement;
    internal AchievementState   m_state;
    
    /// <summary>
    /// Setup Element.
    /// </summary>
    public void SetupAchievementTabElement(Achievement achievement)
    {
        m_achievement = achievement;
        // Alternating alpha by id parity stripes the list: id 4 gives 0.15, id 5 gives 0.30.
        m_background.alpha = (achievement.id % 2 == 0) ? 0.15f : 0.30f;
        m_description.text = achievement.name;

        // status is cast straight to the enum, so its integer values must match AchievementState.
        SetState((AchievementState)achievement.status);
    }

    /// <summary>
    /// Seta as cosias visuais dependendo do estado.
    /// </summary>
    void SetState(AchievementState state)
    {
        m_state = state;
        m_description.color = (state == AchievementState.Locked) ? Color.grey : Color.white;
        m_medalSprite.color = (state == AchievementState.Locked) ? Color.grey : Color.white;
        m_collecXpButton.m_button.isEnabled = (state == AchievementState.UnlockNow);
        m_collecXpButton.m_button.UpdateColor(true);

        NGUITools.SetActive(m_collecXpButton.m_collectNowLabel.gameObject, state == AchievementState.UnlockNow);
        NGUITools.SetActive(m_collecXpButton.m_xpLabel.gameObject, state == AchievementState.UnlockNow);
        NGUITools.SetActive(m_collecXpButton.m_xpCenterLabel.gameObject, state == AchievementState.Locked);
        // Unlocked rows hide the whole button; locked rows keep it visible but disabled, showing
        // only the centre label.
        NGUITools.SetActive(m_collecXpButton.gameObject, state != AchievementState.Unlocked);
    }
    
    //-----------------------------------------------------------------------------------------------------------------------------
    
    /// <summary>
    /// Quando presiona a button.
    /// </summary>
    public void OnPressCollectXp()
    {
        // The early return keeps a second press from writing the status again.
        if (m_state != AchievementState.UnlockNow)
            return;

        m_achievement.SetStatus(1);
        SetState(AchievementState.Unlocked);
    }

    public override void UpdateData(object updateData)
    {
        if(updateData is Achievement)
        {
            Achievement ach = updateData as Achievement;
            SetupAchievementTabElement(ach);
        }
    }
}
