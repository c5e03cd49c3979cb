/*
 * Gives each UITweener in m_tweens a random start delay, drawn uniformly between m_interval.x and
 * m_interval.y, and does nothing when the array is null.
 */
using UnityEngine;

public class RandomizeTweenStarts : MonoBehaviour
{
	public UITweener[] m_tweens;
	public Vector2 m_interval = new Vector2(0, 1f);

    [ContextMenu("Randomize Tweens")]
	public void RandomizeTweens(){
		if (m_tweens == null) {
			return;
		}
		for (int i = 0; i < m_tweens.Length; i++) {
			m_tweens[i].delay = Mathf.Lerp(m_interval.x, m_interval.y, Random.value);
		}
	}
}
