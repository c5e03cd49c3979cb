/*
 * Pager bar with next and previous buttons and a page counter. SetupButtonsHUBElement stores both
 * callbacks and sets button states from the page numbers; the press handlers invoke the stored
 * callbacks when set.
 */
using UnityEngine;

public class ButtonsHUBElement : MonoBehaviour
{
    [Header("Elements:")]
    public UIButton m_nextButton;
    public UIButton m_prevButton;
    public UILabel m_pagesLabel;

    private OnPressNextButton onPressNextButton;
    private OnPressPrevButton onPressPrevButton;

    /// <summary>
    /// Setup
    /// </summary>
    public void SetupButtonsHUBElement(int curPage, int totalPages, OnPressNextButton callbackNext, OnPressPrevButton callbackPrev)
    {
        onPressNextButton = callbackNext;
        onPressPrevButton = callbackPrev;

        // Pages are one-based: page 1 of 3 disables previous and page 3 of 3 disables next.
        m_nextButton.isEnabled = curPage < totalPages;
        m_prevButton.isEnabled = curPage > 1;

        m_pagesLabel.text = string.Format("{0}/{1}", curPage, totalPages);
    }

    //---------------------------------------------------------------------------------------------------

    /// <summary>
    /// Next Button.
    /// </summary>
    public void OnPressNext()
    {
        if (onPressNextButton != null)
            onPressNextButton();
    }

    /// <summary>
    /// Prev Button.
    /// </summary>
    public void OnPressPrev()
    {
        if (onPressPrevButton != null)
            onPressPrevButton();
    }
}
