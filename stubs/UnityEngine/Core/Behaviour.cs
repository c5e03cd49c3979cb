// Stand-in for the engine's Behaviour: a component that can be enabled and disabled.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value)
				{
					return;
				}
				m_enabled = value;
				MonoBehaviour behaviour = this as MonoBehaviour;
				if ((object)behaviour != null && behaviour.IsAlive)
				{
					EngineLoop.RefreshBehaviour(behaviour);
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get { return m_enabled && IsAlive && gameObject.activeInHierarchy; }
		}
	}
}
