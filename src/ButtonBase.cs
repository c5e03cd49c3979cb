/*
 * Finds and restyles the parts of an NGUI button. Lazy getters locate the UIButton, the main
 * sprite, the side sprite, the label and the glyph sprite, and cache each hit in its serialized
 * field. They search the button's tween target, the object's own components and direct children
 * that carry known names. FindParts runs these lookups in dependency order. ApplySet then pushes
 * materials and label colors from one of three shared default sets onto the found parts and
 * rebuilds the affected panels. OnClick plays the configured click sound and is the hook that
 * subclasses override.
 */
using UnityEngine;
using System.Collections.Generic;

public class ButtonBase : KartMonoBehaviour {

    /// <summary>
    /// Style for one side: materials for the main, side and glyph sprites, plus the label's text
    /// and effect colors; a null material is assigned as it is.
    /// </summary>
    public class ButtonBaseDefaults
    {
		public Material m_mainMat;
		public Material m_sideMat;
        public Material m_glyphMat;
        public bool m_uncollaped = false;
        public Color m_labelColor = Color.white;
        public Color m_labelBorder = Color.gray;
    }

    [Header("Parts:")]
    public UISprite m_main;
    public UILabel m_label;
    public UISprite m_glyph;
    public UISprite m_side;
	public UISprite m_border;
    public UIButton m_button;

    /// <summary>
    /// Name passed to ManagerSounds.Play on click; an empty string turns the sound off.
    /// </summary>
    [Header("Parameters:")]
    public string m_soundName = "Button click";

	/// <summary>
	/// Each getter runs its lazy lookup before returning, so reading a property can fill the field;
	/// setters store the value without any lookup.
	/// </summary>
	public UIButton Button { get { GetButton(); return m_button; } set { m_button = value; } }
	public UISprite Main { get { GetMain(); return m_main; } set { m_main = value; } }
	public UISprite Side { get { GetSide(); return m_side; } set { m_side = value; } }
	public UISprite Glyph { get { GetGlyph(); return m_glyph; } set { m_glyph = value; } }
	public UILabel Label { get { GetLabel(); return m_label; } set { m_label = value; } }

    ButtonBaseDefaults _setLeft = null;
    /// <summary>
    /// The static m_set* objects are shared by every ButtonBase, so editing one side's defaults
    /// changes it for all buttons; the _set* instance fields only mirror them once a getter has
    /// run.
    /// </summary>
    static ButtonBaseDefaults m_setLeft = null;
    ButtonBaseDefaults _setCenter = null;
    static ButtonBaseDefaults m_setCenter = null;
    ButtonBaseDefaults _setRight = null;
    static ButtonBaseDefaults m_setRight = null;

    /// <summary>
    /// Creates the shared set on first access and returns that same object afterwards; SetCenter
    /// and SetRight work the same way.
    /// </summary>
    public ButtonBaseDefaults SetLeft {
        
        get
        {
            if(m_setLeft == null)
            {
                m_setLeft = new ButtonBaseDefaults();
            }
            _setLeft = m_setLeft;
            return m_setLeft;
        }
    }
    public ButtonBaseDefaults SetCenter
    {

        get
        {
            if(m_setCenter == null)
            {
                m_setCenter = new ButtonBaseDefaults();
            }
            _setCenter = m_setCenter;
            return m_setCenter;
        }
    }
    public ButtonBaseDefaults SetRight
    {

        get
        {
            if(m_setRight == null)
            {
                m_setRight = new ButtonBaseDefaults();
            }
            _setRight = m_setRight;
            return m_setRight;
        }
    }

    /// <summary>
    /// Collects direct children of parent whose name equals a list entry, ordered first by list
    /// position and then by child order, so earlier names take priority. Returns null for a null
    /// parent and an empty array when nothing matches.
    /// </summary>
    Transform[] GetChildrenTransformByNames(Transform parent, string[] list)
    {
        if (parent == null)
        {
            return null;
        }

        // Lookup by name matching
        List<Transform> matches = new List<Transform>();
        foreach (string name in list)
        {
            foreach (Transform child in parent)
            {
                if (child.name == name)
                {
                    matches.Add(child);
                }
            }
        }
        return matches.ToArray();
    }

    /// <summary>
    /// Walks the name-ordered matches and returns the first that carries a T component, or
    /// default(T) otherwise. For {Main, Background}, a Main child without a UISprite falls through
    /// to a Background child.
    /// </summary>
    T GetChildTransformByNames<T>(Transform parent, string[] list)
    {
        Transform[] matchesTransform = GetChildrenTransformByNames(parent, list);
        T wanted = default(T);
        if (matchesTransform == null)
            return wanted;
        if (matchesTransform.Length == 0)
            return wanted;

        foreach (Transform child in matchesTransform)
        {
            // Return the first matching child that has the wanted component
            wanted = child.GetComponent<T>();
            if (wanted != null)
                return wanted;
        }
        return wanted;
    }

    void Start()
    {
        // Only checks this GameObject; GetButton widens the search to children.
        if(m_button == null)
        {
            m_button = GetComponent<UIButton>();
        }
    }

    public void SetLabel(string text)
    {
        if (m_label != null)
        {
            m_label.text = text;
        }
    }

    public void SetGlyph(string name)
    {
        if (m_glyph != null)
        {
            m_glyph.spriteName = name;
        }
    }

    /// <summary>
    /// Runs on NGUI's click message; overrides call base to keep the sound.
    /// </summary>
    protected virtual void OnClick()
    {
        if( m_soundName.Length > 0)
            ManagerSounds.Play(m_soundName);
    }

	public void GetButton()
	{
		if(m_button == null)
		{
			m_button = GetComponentInChildren<UIButton>();
		}
	}

	/// <summary>
	/// Search order: the tween target's sprite, the button object's own sprite, this object's
	/// sprite, then a direct child named Main or Background. Reading Button runs GetButton first.
	/// </summary>
	public void GetMain()
	{
		if (m_main == null && Button != null && Button.tweenTarget != null)
		{
			m_main = Button.tweenTarget.GetComponent<UISprite>();
			if (m_main == null)
			{
                m_main = Button.GetComponent<UISprite>();
			}
		}
		if (m_main == null)
		{
			m_main = GetComponent<UISprite>();
		}
		if (m_main == null)
		{
			m_main = GetChildTransformByNames<UISprite>(transform, new string[] { "Main", "Background" });
		}
	}

	public void GetSide()
	{
		// A part that is already assigned, including one set in the Inspector, is kept.
		if(m_side != null) return;

	    string[] sideNames = {"Side", "side", "Border", "border"};
        // Reads the m_main field without calling GetMain, so the search under the main sprite only
        // happens if that sprite was found earlier, as FindParts arranges.
        if (m_main != null)
        {
            m_side = GetChildTransformByNames<UISprite>(m_main.transform, sideNames);
        }
        if (m_side == null)
        {
            m_side = GetChildTransformByNames<UISprite>(transform, sideNames);
        }
	}

	public void GetLabel()
	{
		if(m_label != null) return;

	    string[] labelNames = {"Label", "label", "text", "Text", "Name", "name"};
        // Searches under the button first, then under the main sprite (which the Main getter may
        // resolve), then among this object's own children.
        if (Button != null)
        {
            m_label = GetChildTransformByNames<UILabel>(m_button.transform, labelNames);
        }
        if(m_label != null) return;

        if (Main != null)
            m_label = GetChildTransformByNames<UILabel>(Main.transform, labelNames);

        if (m_label == null)
            m_label = GetChildTransformByNames<UILabel>(transform, labelNames);
        
	}

	public void GetGlyph()
	{
		if(m_glyph != null) return;

	    string[] glyphNames = {"Glyph", "glyph", "Symbol", "symbol", "Icon", "icon"};
        // Same three-step search as GetLabel, using glyph names.
        if (Button != null)
        {
            m_glyph = GetChildTransformByNames<UISprite>(Button.transform, glyphNames);
        }
        if (m_glyph != null) return;

        if (Main != null)
            m_glyph = GetChildTransformByNames<UISprite>(Main.transform, glyphNames);

        if (m_glyph == null)
            m_glyph = GetChildTransformByNames<UISprite>(transform, glyphNames);
	}

    /// <summary>
    /// Also offered in the component's Inspector context menu. GetMain runs before GetSide because
    /// GetSide only reads the main sprite that has already been found.
    /// </summary>
    [ContextMenu("Find Parts")]
    public void FindParts()
    {
        GetMain();
		GetSide();
        GetLabel();
        GetGlyph();
		GetButton();
    }

	/// <summary>
	/// Assigns the material and returns the sprite's panel so the caller can rebuild it; a null
	/// sprite or a missing panel gives null.
	/// </summary>
	public UIPanel ApplyMaterialToUISprite(UISprite s, Material m)
	{
		if(s == null) return null;
		s.material = m;
		if(s.panel != null)
		{
			return s.panel;
		}
		return null;
	}
    
    /// <summary>
    /// Uses the part fields directly, so parts must already be found through FindParts or the
    /// property getters; any part still null is skipped.
    /// </summary>
    public void ApplySet(ButtonBaseDefaults set)
    {
        if (set == null)
            return;

		// Null entries from missing sprites or panels are collected too, then skipped when
		// rebuilding.
		List<UIPanel> panelsToRebuild = new List<UIPanel>();
		panelsToRebuild.Add(ApplyMaterialToUISprite(m_main, set.m_mainMat));
		panelsToRebuild.Add(ApplyMaterialToUISprite(m_side, set.m_sideMat));
		panelsToRebuild.Add(ApplyMaterialToUISprite(m_glyph, set.m_glyphMat));

        if (m_label != null)
        {
            m_label.color = set.m_labelColor;
            m_label.effectColor = set.m_labelBorder;
            if (m_label.panel != null)
            {
				panelsToRebuild.Add(m_label.panel);
            }
        }
        // Rebuilding the draw calls makes the panels render with the new materials and colors.
        for(int i=0; i<panelsToRebuild.Count; ++i)
		{
			if (panelsToRebuild [i] != null)
			{
				panelsToRebuild[i].RebuildAllDrawCalls();
			}
		}
    }
    
    /// <summary>
    /// Inspector context-menu entries that apply the shared left, center or right set to this
    /// button.
    /// </summary>
    [ContextMenu("Apply Left Colors")]
    public void ApplySetLeft()
    {
        ApplySet(this.SetLeft);
    }
    [ContextMenu("Apply Center Colors")]
    public void ApplySetCenter()
    {
        ApplySet(this.SetCenter);
    }

    [ContextMenu("Apply Right Colors")]
    public void ApplySetRight()
    {
        ApplySet(this.SetRight);
    }
}
