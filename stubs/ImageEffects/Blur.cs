// Stand-in for the Standard Assets' Blur image effect: a blank camera part that keeps its settings.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class Blur : MonoBehaviour
	{
		public int iterations = 3;

		public float blurSpread = 0.6f;

		public Shader blurShader = null;
	}
}
