// Stand-in for the engine's UnityEngine.EventSystems.EventSystem: keeps the selected object; one is made on demand.
namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		private static EventSystem s_current;

		private GameObject m_currentSelected;

		// The game's scenes always hold an event system; when none is live, one is made and kept across loads.
		public static EventSystem current
		{
			get
			{
				if (s_current == null)
				{
					GameObject go = new GameObject("EventSystem");
					DontDestroyOnLoad(go);
					s_current = go.AddComponent<EventSystem>();
				}
				return s_current;
			}
			set { s_current = value; }
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			m_currentSelected = selected;
		}

		private void OnEnable()
		{
			if (s_current == null)
			{
				s_current = this;
			}
		}

		private void OnDisable()
		{
			if (s_current == this)
			{
				s_current = null;
			}
		}
	}
}
