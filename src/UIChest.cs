using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Clase que agrupa toda la funcionalidad de la chest y sus animaciones
/// </summary>
public class UIChest : MonoBehaviour 
{
	public Animator m_animator;
	public MeshRenderer m_chestCap;
	public MeshRenderer[] m_chestParts;

	private int m_triggerOpenChest = Animator.StringToHash("OpenChest");	//se ha pulsado sobre la chest y queremos que se ilumine y se abra
	private int m_triggerShowItem = Animator.StringToHash("ShowItem");		//hemos obtenido el item para mostrarlo en el viewport
	private int m_triggerLeaveScreen = Animator.StringToHash("LeaveScreen");	//la chest abandona la pantalla
	private int m_triggerReadyToOpen = Animator.StringToHash("ReadyToOpen");	//animacion de sin chest en la que se ilumina la llave
	private string m_nameEnter = "Enter";
	private string m_nameOpen = "Open";
	private string m_nameItem = "Item";
	private string m_nameLeave = "Leave";
	private string m_nameReady = "Ready";

	private List<AnimElement> m_animQueue = new List<AnimElement>(); 
	private bool m_enable;
	public class AnimElement
	{
		public string name;
		public bool active;
		public OnChestAnimFinish onFinish;

		public AnimElement(string name, OnChestAnimFinish onFinish)
		{
			this.name = name;
			this.onFinish = onFinish;
			this.active = true;
		}
	}

	void OnEnable()
	{
		if (m_animQueue.Count > 0 && m_animQueue[0].name != "Neutral")
			m_animQueue.Insert(0, new AnimElement("Neutral", null));
		m_enable = true;
	}

	void OnDisable()
	{
		m_enable = false;
	}

	#region pending work

	/// <summary>
	/// Checks the end animation.
	/// </summary>
	void LateUpdate()
	{
		if (!m_enable)
			return;	

		if (m_animQueue.Count > 0)
		{
			if (Mathf.Clamp01(m_animator.GetCurrentAnimatorStateInfo(0).normalizedTime) == 1)
			{
				if (m_animQueue[0].onFinish != null)
					m_animQueue[0].onFinish();

				m_animQueue.RemoveAt(0);

				if (m_animQueue.Count > 0)
					m_animator.Play(m_animQueue[0].name);
			}
		}
	}

	void PlayAnim(string name, OnChestAnimFinish callback)
	{
		if (m_animator)
		{
			m_animQueue.Add(new AnimElement(name, callback));
			if (Mathf.Clamp01(m_animator.GetCurrentAnimatorStateInfo(0).normalizedTime) == 1)
				m_animator.Play(name, -1, 0.0f);
		}
	}

	/// <summary>
	/// Changes the theme.
	/// </summary>
	/// <param name="theme"><c>"*"</c> or <c>string.Empty</c> leave the theme unchanged</param>
	public void ChangeTheme(string theme)
	{
		if (theme == "*" || theme.Length == 0)
			return;

		//cap operation, visual theme
		Material capMat = m_chestCap.material;

		int thLength = 8;
		float division = 1.0f / thLength;

		int tIndex = (int)System.Enum.Parse(typeof(KartName), theme);

		Vector2 offset = new Vector2((tIndex+1)%thLength * division, 1 - (Mathf.Floor(tIndex / thLength + 1)) * division);
		capMat.SetTextureOffset("_MainTex", offset);
		m_chestCap.material = capMat;

		//body operation, logic theme
		KartColor kartColor = PlayerProfile.gameData.slots.GetChestColor(theme);

		UnityEngine.Renderer[] chestRenderers = GetComponentsInChildren<UnityEngine.Renderer>();
		if (kartColor != null)
			kartColor.ApplyMaterialsToChest(chestRenderers);
	}

	public void Enter(OnChestAnimFinish callback = null)
	{
		PlayAnim(m_nameEnter, callback);
	}

	public void Open(OnChestAnimFinish callback = null)
	{
		PlayAnim(m_nameOpen, callback);
	}

	public void ShowItem(OnChestAnimFinish callback = null)
	{
		PlayAnim(m_nameItem, callback);
	}

	public void LeaveScreen(OnChestAnimFinish callback = null)
	{
		PlayAnim(m_nameLeave, callback);
	}

	public void ReadyToOpen(OnChestAnimFinish callback = null)
	{
		PlayAnim(m_nameReady, callback);
	}

	public AnimatorStateInfo GetCurAnimInfo()
	{
		return m_animator.GetCurrentAnimatorStateInfo(0);
	}

	public void ResetAnim()
	{
		m_animQueue.Clear();
		m_animator.Rebind();
	}
	#endregion
}
