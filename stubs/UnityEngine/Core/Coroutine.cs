// Stand-in for the engine's Coroutine: the running state of one StartCoroutine call (stepped by EngineLoop).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_owner;
		internal readonly IEnumerator m_routine;
		internal readonly string m_methodName;
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal bool m_done;

		// What the coroutine waits for, and from which frame / fixed step.
		internal object m_waitFor;
		internal float m_resumeTime;
		internal int m_waitFrame;
		internal int m_waitFixedStep;
		internal bool m_setInEndOfFrame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			m_owner = owner;
			m_routine = routine;
			m_methodName = methodName;
			m_stack.Push(routine);
		}
	}
}
