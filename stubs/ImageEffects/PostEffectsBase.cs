// Stand-in for the Standard Assets' image-effect base: support is always there; the effect draws nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class PostEffectsBase : MonoBehaviour
	{
		protected bool isSupported = true;

		public virtual bool CheckResources()
		{
			return isSupported;
		}

		protected bool CheckSupport(bool needDepth)
		{
			isSupported = true;
			return true;
		}

		// Reuses the material when it already uses the shader, else makes one; no shader gives no material.
		protected Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
		{
			if (s == null)
			{
				Debug.Log("Missing shader in " + ToString());
				enabled = false;
				return null;
			}
			if (m2Create != null && m2Create.shader == s)
			{
				return m2Create;
			}
			m2Create = new Material(s);
			m2Create.hideFlags = HideFlags.DontSave;
			return m2Create;
		}

		protected void ReportAutoDisable()
		{
			Debug.LogWarning("The image effect " + ToString() + " has been disabled as it's not supported on the current platform.");
		}
	}
}
