// Stand-in for the engine's AnimatorStateInfo: the state an Animator layer plays and how far it has run.
namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		readonly int m_fullPathHash;
		readonly int m_shortNameHash;
		readonly float m_normalizedTime;

		internal AnimatorStateInfo(int fullPathHash, int shortNameHash, float normalizedTime)
		{
			m_fullPathHash = fullPathHash;
			m_shortNameHash = shortNameHash;
			m_normalizedTime = normalizedTime;
		}

		public int fullPathHash
		{
			get { return m_fullPathHash; }
		}

		public int shortNameHash
		{
			get { return m_shortNameHash; }
		}

		public float normalizedTime
		{
			get { return m_normalizedTime; }
		}

		public float length
		{
			get { return 1f; }
		}

		public bool IsName(string name)
		{
			int hash = Animator.StringToHash(name);
			return hash == m_fullPathHash || hash == m_shortNameHash;
		}
	}
}
