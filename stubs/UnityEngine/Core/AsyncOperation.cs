// Stand-in for the engine's AsyncOperation: whoever starts the work completes it; coroutines wait on isDone.
using System;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		bool m_isDone;
		float m_progress;
		Action<AsyncOperation> m_completed;

		public AsyncOperation()
		{
			allowSceneActivation = true;
		}

		public bool isDone
		{
			get { return m_isDone; }
		}

		public float progress
		{
			get { return m_progress; }
		}

		public int priority { get; set; }

		public bool allowSceneActivation { get; set; }

		public event Action<AsyncOperation> completed
		{
			add
			{
				if (m_isDone)
				{
					value?.Invoke(this);
				}
				else
				{
					m_completed += value;
				}
			}
			remove { m_completed -= value; }
		}

		internal void SetProgress(float value)
		{
			m_progress = value;
		}

		// Marks the operation done and raises completed.
		internal void Complete()
		{
			if (m_isDone)
			{
				return;
			}
			m_progress = 1f;
			m_isDone = true;
			Action<AsyncOperation> handlers = m_completed;
			m_completed = null;
			handlers?.Invoke(this);
		}
	}
}
