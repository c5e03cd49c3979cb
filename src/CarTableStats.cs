/*
 * Kart stats table that shows each stat as a number and, after a change, the difference from the
 * saved value in red or green. UpdateBars and SaveBars fill the StatsNumber entries in a fixed
 * order: six base stats, their sum, weight, then up to three special stats if the array is long
 * enough; UpdateBars also fills the three special bars. SaveValue records a baseline and
 * UpdateValue compares against it. The shared static colour pair is filled in Start.
 */
using System;
using UnityEngine;

public class CarTableStats : MonoBehaviour {
    /// <summary>
    /// One stat cell; invert swaps the red and green choice for increases and decreases.
    /// </summary>
    [Serializable]
    public class StatsNumber
    {
        public UILabel m_numDefault;
        public UILabel m_numAux;
		public bool invert = false;
        public bool useAuxLabel = true;

        /// <summary>
        /// -1 marks a cell not yet saved, so an UpdateValue before any SaveValue compares against
        /// -1.
        /// </summary>
        internal int m_numDefaultValue = -1;
        internal int m_numDiffValue = -1;
        internal int m_numValue = -1;

        /// <summary>
        /// Update nos numeros.
        /// </summary>
        public void UpdateValue(int newValue)
        {
            // m_numValue only changes in SaveValue, so repeated updates keep diffing against the
            // saved baseline: saved 50, then 55 shows (+5), then 48 shows (-2).
            m_numDefaultValue = m_numValue;
            m_numDiffValue = Mathf.Abs(m_numDefaultValue - newValue);

            if (m_numDefault != null)
                m_numDefault.text = newValue.ToString();

            if (useAuxLabel && m_numAux != null)
            {
                // Equal values take the minus sign, but a zero difference hides the label.
                m_numAux.text = "(" + (newValue > m_numDefaultValue ? "+" : "-") + m_numDiffValue + ")";
                // Without invert, a rise picks index 1 (green) and a fall index 0 (red); invert
                // reverses this.
                m_numAux.color = newValue > m_numDefaultValue ? invert ? CarTableStats.m_numColors[0] : CarTableStats.m_numColors[1] : 
                	invert ? CarTableStats.m_numColors[1] : CarTableStats.m_numColors[0];
                NGUITools.SetActive(m_numAux.gameObject, m_numDiffValue > 0);
            }
            else if (m_numDefault != null)
            {
	            // When no aux label is used, the main number itself is tinted instead, staying
	            // white when unchanged.
	            m_numDefault.color = newValue == m_numDefaultValue ? Color.white :
                	newValue > m_numDefaultValue ? invert ? CarTableStats.m_numColors[0] : CarTableStats.m_numColors[1] : 
	                invert ? CarTableStats.m_numColors[1] : CarTableStats.m_numColors[0];
            }
        }

        /// <summary>
        /// Salva o valor atual como default.
        /// </summary>
        public void SaveValue(int newValue)
        {
            m_numDefaultValue = newValue;
            m_numValue = newValue;
            m_numDiffValue = 0;

            if (m_numDefault != null)
            {
                m_numDefault.color = Color.white;
                m_numDefault.text = m_numDefaultValue.ToString();
            }

            if (m_numAux != null)
            {
                m_numAux.text = string.Empty;
                NGUITools.SetActive(m_numAux.gameObject, false);
            }
        }
    }

    public StatsNumber[]   m_nums;

    public UISprite m_dashBar;
    public UISprite m_driftBar;
    public UISprite m_shieldBar;

    /// <summary>
    /// Static, so shared by every table and cell; index 0 holds red and index 1 green once Start
    /// has run.
    /// </summary>
    public static Color[]   m_numColors = new Color[2];

    public Transform        m_defaultStatsContainer;
    public Transform        m_specialStatsContainer;

    void Start ()
    {
        Color colorRed, colorGreen;
        
        if(ColorUtility.TryParseHtmlString("#FF0000FF", out colorRed))
			m_numColors[0] = colorRed;
        if(ColorUtility.TryParseHtmlString("#55FF00FF", out colorGreen))
			m_numColors[1] = colorGreen;
    }

    /// <summary>
    /// Atualiza as barras de status.
    /// </summary>
    public void UpdateBars(KartStatsPlayer stats)
    {
        KartPartStats kps = stats.GetFullStats(true);

        // The order here must match the m_nums layout; the first eight entries are indexed without
        // bounds checks.
        int index = 0;
        m_nums[index++].UpdateValue(kps.speed);
        m_nums[index++].UpdateValue(kps.acceleration);
        m_nums[index++].UpdateValue(kps.drifting);
        m_nums[index++].UpdateValue(kps.handling);
        m_nums[index++].UpdateValue(kps.boost);
        m_nums[index++].UpdateValue(kps.offroad);
        m_nums[index++].UpdateValue(kps.speed + kps.acceleration + kps.drifting + kps.handling + kps.boost + kps.offroad);
        m_nums[index++].UpdateValue(kps.weight);

        if(index < m_nums.Length)
            m_nums[index++].UpdateValue(stats.GetSpecialPoints(KartSpecialType.Nitro));

        if(index < m_nums.Length)
            m_nums[index++].UpdateValue(stats.GetSpecialPoints(KartSpecialType.SuperDrift));

        if(index < m_nums.Length)
            m_nums[index++].UpdateValue(stats.GetSpecialPoints(KartSpecialType.Shield));

        // Each special point fills a tenth of its bar: 7 points give 0.7.
        m_dashBar.fillAmount = 0.1f * stats.GetSpecialPoints(KartSpecialType.Nitro);
        m_driftBar.fillAmount = 0.1f * stats.GetSpecialPoints(KartSpecialType.SuperDrift);
        m_shieldBar.fillAmount = 0.1f * stats.GetSpecialPoints(KartSpecialType.Shield);
    }

    /// <summary>
    /// Salva os valores atuais como default.
    /// </summary>
    public void SaveBars(KartStatsPlayer stats)
    {
        KartPartStats kps = stats.GetFullStats(true);

        int index = 0;
        m_nums[index++].SaveValue(kps.speed);
        m_nums[index++].SaveValue(kps.acceleration);
        m_nums[index++].SaveValue(kps.drifting);
        m_nums[index++].SaveValue(kps.handling);
        m_nums[index++].SaveValue(kps.boost);
        m_nums[index++].SaveValue(kps.offroad);
        m_nums[index++].SaveValue(kps.speed + kps.acceleration + kps.drifting + kps.handling + kps.boost + kps.offroad);
        m_nums[index++].SaveValue(kps.weight);
		
        if (index < m_nums.Length)
            m_nums[index++].SaveValue(stats.GetSpecialPoints(KartSpecialType.Nitro));

        if(index < m_nums.Length)
            m_nums[index++].SaveValue(stats.GetSpecialPoints(KartSpecialType.SuperDrift));

        if (index < m_nums.Length)
            m_nums[index++].SaveValue(stats.GetSpecialPoints(KartSpecialType.Shield));
    }

    public void OnPressDrift() {
		// Each info button opens an information dialog with a localized message and a callback
		// that does nothing.
		DialogGeneric.SetupDialogGenericStatic(DialogType.Information, string.Empty, Localization.Get("Special_Msg_SuperDrift"), (bool op) => {return;});
    }

    public void OnPressShield() {
	    DialogGeneric.SetupDialogGenericStatic(DialogType.Information, string.Empty, Localization.Get("Special_Msg_Shield"), (bool op) => {return;} );
    }

    public void OnPressDash() {
		DialogGeneric.SetupDialogGenericStatic(DialogType.Information, string.Empty, Localization.Get("Special_Msg_Nitro"), (bool op) => {return;} );
    }
}
