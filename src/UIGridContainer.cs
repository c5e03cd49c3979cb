/*
 * Repositions a UIGrid and then reruns the EnvelopContent that targets it. In play mode Execute
 * only sets a flag so the work runs once in the next LateUpdate, while outside play mode it runs
 * at once.
 */
using UnityEngine;

public class UIGridContainer : KartMonoBehaviour
{
	public UIGrid grid;
	public EnvelopContent envelop;

	private bool execute;

	public void SetGrid(UIGrid nGrid)
	{
		grid = nGrid;
		envelop.targetRoot = grid.transform;
	}

	[ContextMenu("Execute")]
	public virtual void Execute()
	{
		if (Application.isPlaying)
		{
			execute = true;
		}
		else
		{
			ExecuteInternal();
		}
	}

	void LateUpdate()
	{
		if (execute)
			ExecuteInternal();
	}

	void ExecuteInternal()
	{
		execute = false;
		if (grid == null)
			return;

		grid.Reposition();
		if (envelop != null)
		{
			//HACK. Restore the '6' ;-)
			envelop.Execute();
			envelop.Execute();
			envelop.Execute();
			envelop.Execute();
			envelop.Execute();
			envelop.Execute();
		}
	}
}
