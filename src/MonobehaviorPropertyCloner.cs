using UnityEngine;

public class MonobehaviorPropertyCloner : MonoBehaviour
{
	[HeaderAttribute("SOURCES (multiple? yes!):")]
	[SerializeField]
	private MonoBehaviour[] m_monobehaviors;
	[HeaderAttribute("TARGET:")]
	[SerializeField]
	private MonoBehaviour m_target;
}
