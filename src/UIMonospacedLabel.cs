/*
 * Shows a time with one UILabel per character so each digit keeps a fixed slot. CreateLabels
 * clones a template label for every character of m_format under a UITable. SetText turns the
 * format's runs of '0' into numbered format items filled with whole minutes, seconds and
 * milliseconds. Every setter first makes sure the labels exist, and negative or infinite times
 * show a dashed placeholder.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIMonospacedLabel : MonoBehaviour
{
    public UITable m_table;
    public string m_format;
    public int m_fontSize;
    public UILabel m_labelMaster;        

    private List<UILabel> m_labels;
    private bool m_start;

    void Awake()
    {
        Init();
    }

    /// <summary>
    /// The m_start guard makes labels get built once, whichever of Awake or a setter runs first; an
    /// empty format still sets the guard and leaves no labels.
    /// </summary>
    private void Init()
    {
        if (!m_start)
        {
            CreateLabels();
            m_start = true;
        }
    }

    public void SetTextSec(float seconds)
    {
        if (seconds < 0f || float.IsInfinity(seconds))
        {
            ResetTimeString();
            return;
        }

        System.TimeSpan ts = System.TimeSpan.FromSeconds(seconds);
        SetText(ts);
    }

    public void SetTextMilli(float milliseconds)
    {
        if (milliseconds < 0f || float.IsInfinity(milliseconds))
        {
            ResetTimeString();
            return;
        }

        System.TimeSpan ts = System.TimeSpan.FromMilliseconds(milliseconds);
        SetText(ts);
    }

    public void SetText(System.TimeSpan ts)
    {
        Init();

        //formatting
        string formattedStr = string.Empty;
        string str = string.Empty;

        bool started = false;
        int paramIndex = 0;
        // Each run of '0' becomes one numbered item; for example, "00:00.000" becomes
        // "{0:00}:{1:00}.{2:000}", closing the last item at the end of the string.
        for (int i = 0; i < m_format.Length; i++)
        {
            if (m_format[i] == '0')
            {
                if (!started)
                {
                    formattedStr += "{" + paramIndex + ":";
                    paramIndex++;
                    started = true;
                }
                if (started)
                {
                    formattedStr += m_format[i];
                    if (i + 1 == m_format.Length)
                    {
                        formattedStr += "}";
                        started = false;
                    }
                    continue;
                }
                continue;
            }

            if (started)
            {
                formattedStr += "}";
                started = false;
            }

            formattedStr += m_format[i];
        }

        
        // Minutes are whole total minutes, so 75.5 seconds with the format above gives
        // "01:15.500", and 125 minutes gives "125:…" with an extra character.
        str = string.Format(formattedStr, (int)ts.TotalMinutes, ts.Seconds, ts.Milliseconds);
        
        if (m_labels != null)
        {
            for (int i = 0; i < m_labels.Count; i++)
            {
                // Labels map to characters by index, so characters past the label count are not
                // shown.
                m_labels[i].text = str[i].ToString();
            }
        }
    }

    private void ResetTimeString()
    {
        // Routed through SetText(string), so the placeholder is split one character per label like
        // a formatted time.
        SetText("---:--'--");
    }

    public void SetText(string text)
    {
        Init();
        if (m_labels != null)
        {
            for (int i = 0; i < m_labels.Count; i++)
            {
                m_labels[i].text = text[i].ToString();
            }
        }
    }

    [ContextMenu("Create Labels")]
    public void CreateLabels()
    {
        m_labels = new List<UILabel>();

        // Old children are destroyed first, so repeated calls do not stack extra labels under the
        // table.
        foreach (Transform child in m_table.transform)
        {
            Destroy(child.gameObject);
        }

        if (string.IsNullOrEmpty(m_format))
        {
            Debug.LogError("UIMonospacedLabel ERROR! Format is NULL or EMPTY!");
            return;
        }

        for (int i = 0; i < m_format.Length; i++)
        {
            var label = NGUITools.AddChild(m_table.gameObject, m_labelMaster.gameObject).transform;
            NGUITools.SetActive(label.gameObject, true);
            label.name = i.ToString("D2") + "_label";
            var lbl = label.GetComponent<UILabel>();
            // Each label first resizes freely to its format character so the table can lay out a
            // natural slot width.
            lbl.overflowMethod = UILabel.Overflow.ResizeFreely;
            lbl.fontSize = m_fontSize;
            lbl.text = m_format[i].ToString();
            m_labels.Add(label.GetComponent<UILabel>());
        }

        m_table.Reposition();
        for (int i = 0; i < m_labels.Count; i++)
        {
            // After layout the labels switch to shrinking, so wider characters set later are
            // scaled into their existing slot.
            m_labels[i].overflowMethod = UILabel.Overflow.ShrinkContent;
        }
    }
    
    void Update()
    {
    }
}
