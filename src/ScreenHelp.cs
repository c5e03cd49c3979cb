/*
 * Paged help overlay. Each page in the grid reports back through OnCenterPageFinished when it
 * becomes centred, and that callback updates the heading and the page dots. Clicking the blocker
 * behind the overlay, or calling CloseScreen, closes it while the window is interactable.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScreenHelp : ScreenBase
{
    public static ScreenHelp instance { get; private set; }

    [Header("Elements:", order = 1)]
    public UIScrollView m_scrollPages;
    public UIGrid m_gridPages;
    public UIPageDots m_pageDots;
    public UILabel m_labelCurMode;

    public override void InitScreen()
    {
        instance = this;

        m_blockerWidget.onButtonClick += CloseScreen;

        InitHelp();
    }

    public void InitHelp()
    {
        // Every grid child needs a HelpPageElement, because the GetComponent result is used
        // without a check.
        List<Transform> m_listHelpPages = m_gridPages.GetChildList();

        foreach (Transform t in m_listHelpPages)
        {
            t.GetComponent<HelpPageElement>().SetupHelpPage(OnCenterPageFinished);
        }

        // The dot count comes from the number of HelpPages values, not from the number of grid
        // children.
        m_pageDots.Count = System.Enum.GetValues(typeof(HelpPages)).Length;
        m_pageDots.DotSelected = 0;
    }

    internal override void ScreenEnable()
    {
        base.ScreenEnable();
    }

    public void SetupHelp(HelpPages page)
    {

    }

    public void OnCenterPageFinished(int pageIndex)
    {
        if (!m_uiWindow.IsInteractable)
        {
            return;
        }

        // The index is cast to HelpPages, so page 0 shows the first value's name in upper case
        // followed by "?".
        m_labelCurMode.text = ((HelpPages)pageIndex).ToString().ToUpper() + "?";
        m_pageDots.DotSelected = pageIndex;
    }

    public void CloseScreen()
    {
        if (!m_uiWindow.IsInteractable)
        {
            return;
        }

        ScreenManager.CloseScreen(typeof(ScreenHelp));
    }
}
