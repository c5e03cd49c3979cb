// Stand-in for the engine's Animator: keeps parameters, layer weights and the state each layer plays; a state's
// normalizedTime advances with the player loop (every state lasts one second); animates nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		static readonly HashSet<Animator> s_all = new HashSet<Animator>(ReferenceEqualityComparer.Instance);

		static Animator()
		{
			EngineLoop.FrameStep += StepAll;
		}

		[System.Serializable]
		sealed class LayerState
		{
			public int fullPathHash;
			public int shortNameHash;
			public float normalizedTime;
			public float weight;
		}

		readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
		readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
		readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();
		readonly Dictionary<int, LayerState> m_layers = new Dictionary<int, LayerState>();
		readonly List<string> m_layerNames = new List<string> { "Base Layer" };

		public float speed { get; set; } = 1f;

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public static int StringToHash(string name)
		{
			unchecked
			{
				uint h = 2166136261u;
				foreach (char c in name ?? "")
				{
					h = (h ^ c) * 16777619u;
				}
				return (int)h;
			}
		}

		void Register()
		{
			s_all.Add(this);
		}

		LayerState Layer(int layer)
		{
			Register();
			LayerState state;
			if (!m_layers.TryGetValue(layer, out state))
			{
				state = new LayerState { weight = layer == 0 ? 1f : 0f };
				m_layers[layer] = state;
			}
			return state;
		}

		/// <summary>
		/// An unknown name is appended to the list and gets a new index, unlike Unity, which
		/// returns -1 for a layer the controller lacks. Asking for "Foo" after only "Base Layer"
		/// gives 1.
		/// </summary>
		public int GetLayerIndex(string layerName)
		{
			int index = m_layerNames.IndexOf(layerName);
			if (index < 0)
			{
				m_layerNames.Add(layerName);
				index = m_layerNames.Count - 1;
			}
			return index;
		}

		public float GetLayerWeight(int layerIndex)
		{
			return Layer(layerIndex).weight;
		}

		public void SetLayerWeight(int layerIndex, float weight)
		{
			Layer(layerIndex).weight = weight;
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			string shortName = stateName;
			string fullPath = stateName;
			int dot = stateName.LastIndexOf('.');
			if (dot >= 0)
			{
				shortName = stateName.Substring(dot + 1);
			}
			else
			{
				int l = layer < 0 ? 0 : layer;
				fullPath = (l < m_layerNames.Count ? m_layerNames[l] : "Layer" + l) + "." + stateName;
			}
			PlayState(StringToHash(fullPath), StringToHash(shortName), layer, normalizedTime);
		}

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			PlayState(stateNameHash, stateNameHash, layer, normalizedTime);
		}

		void PlayState(int fullPathHash, int shortNameHash, int layer, float normalizedTime)
		{
			LayerState state = Layer(layer < 0 ? 0 : layer);
			bool same = state.fullPathHash == fullPathHash || state.shortNameHash == shortNameHash;
			state.fullPathHash = fullPathHash;
			state.shortNameHash = shortNameHash;
			if (!float.IsNegativeInfinity(normalizedTime))
			{
				state.normalizedTime = normalizedTime;
			}
			else if (!same)
			{
				state.normalizedTime = 0f;
			}
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			LayerState state = Layer(layerIndex);
			return new AnimatorStateInfo(state.fullPathHash, state.shortNameHash, state.normalizedTime);
		}

		public void Rebind()
		{
			m_layers.Clear();
		}

		/// <summary>
		/// Only adds deltaTime times speed to each layer's normalizedTime, so a state has run once
		/// after one second at speed 1. Unity's Animator.Update evaluates the controller instead:
		/// transitions, blending and pose writes.
		/// </summary>
		public void Update(float deltaTime)
		{
			Register();
			foreach (LayerState state in m_layers.Values)
			{
				state.normalizedTime += deltaTime * speed;
			}
		}

		static void StepAll(float deltaTime)
		{
			foreach (Animator a in new List<Animator>(s_all))
			{
				if (a == null)
				{
					s_all.Remove(a);
				}
				else if (a.isActiveAndEnabled)
				{
					a.Update(deltaTime);
				}
			}
		}

		public void SetTrigger(string name)
		{
			SetTrigger(StringToHash(name));
		}

		/// <summary>
		/// A trigger is stored as a plain true bool and stays set until ResetTrigger, unlike Unity,
		/// where a transition consumes it.
		/// </summary>
		public void SetTrigger(int id)
		{
			m_bools[id] = true;
		}

		public void ResetTrigger(string name)
		{
			ResetTrigger(StringToHash(name));
		}

		public void ResetTrigger(int id)
		{
			m_bools[id] = false;
		}

		public void SetBool(string name, bool value)
		{
			SetBool(StringToHash(name), value);
		}

		public void SetBool(int id, bool value)
		{
			m_bools[id] = value;
		}

		public bool GetBool(string name)
		{
			return GetBool(StringToHash(name));
		}

		public bool GetBool(int id)
		{
			bool b;
			return m_bools.TryGetValue(id, out b) && b;
		}

		public void SetInteger(string name, int value)
		{
			SetInteger(StringToHash(name), value);
		}

		public void SetInteger(int id, int value)
		{
			m_ints[id] = value;
		}

		public int GetInteger(string name)
		{
			return GetInteger(StringToHash(name));
		}

		public int GetInteger(int id)
		{
			int v;
			return m_ints.TryGetValue(id, out v) ? v : 0;
		}

		public void SetFloat(string name, float value)
		{
			SetFloat(StringToHash(name), value);
		}

		public void SetFloat(int id, float value)
		{
			m_floats[id] = value;
		}

		public float GetFloat(string name)
		{
			return GetFloat(StringToHash(name));
		}

		public float GetFloat(int id)
		{
			float v;
			return m_floats.TryGetValue(id, out v) ? v : 0f;
		}

		public void SetFloat(string name, float value, float dampTime, float deltaTime)
		{
			SetFloat(StringToHash(name), value, dampTime, deltaTime);
		}

		// Moves towards the value, reaching it in about dampTime.
		public void SetFloat(int id, float value, float dampTime, float deltaTime)
		{
			float current = GetFloat(id);
			float t = dampTime <= 0f ? 1f : Mathf.Clamp01(deltaTime / dampTime);
			m_floats[id] = current + (value - current) * t;
		}
	}
}
