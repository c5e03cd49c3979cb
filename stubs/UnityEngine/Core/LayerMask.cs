// Stand-in for the engine's LayerMask: an int bit mask with the engine's built-in layer names.
namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] s_builtInNames = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

		int m_Mask;

		public int value
		{
			get { return m_Mask; }
			set { m_Mask = value; }
		}

		public static implicit operator int(LayerMask mask)
		{
			return mask.m_Mask;
		}

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask mask;
			mask.m_Mask = intVal;
			return mask;
		}

		public static string LayerToName(int layer)
		{
			return layer >= 0 && layer < s_builtInNames.Length ? s_builtInNames[layer] : "";
		}

		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < s_builtInNames.Length; i++)
			{
				if (s_builtInNames[i].Length > 0 && s_builtInNames[i] == layerName)
				{
					return i;
				}
			}
			return -1;
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string layerName in layerNames)
			{
				int layer = NameToLayer(layerName);
				if (layer >= 0)
				{
					mask |= 1 << layer;
				}
			}
			return mask;
		}
	}
}
