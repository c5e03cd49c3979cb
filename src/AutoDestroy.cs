/*
 * Destroys its own game object time seconds after Awake runs.
 */
using UnityEngine;

internal class AutoDestroy : KartMonoBehaviour {
		public float time;
		void Awake(){
			Destroy(gameObject, time);
		}
}
