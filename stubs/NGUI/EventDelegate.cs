// Stand-in for NGUI's EventDelegate: a callback kept in lists that widgets run on their events.
using System.Collections.Generic;

public class EventDelegate
{
	public delegate void Callback();

	/// <summary>
	/// Only a callback is held: NGUI's EventDelegate can also store a target, method name and
	/// parameters set in the editor, and a one-shot flag.
	/// </summary>
	Callback mCallback;

	public EventDelegate(Callback call)
	{
		mCallback = call;
	}

	public bool isValid
	{
		get { return mCallback != null; }
	}

	public bool Execute()
	{
		if (mCallback == null) return false;
		mCallback();
		return true;
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		// A callback may change the list; run over a copy as NGUI tolerates that.
		EventDelegate[] copy = list.ToArray();
		foreach (EventDelegate del in copy)
		{
			if (del != null) del.Execute();
		}
	}

	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		EventDelegate del = new EventDelegate(callback);
		list.Clear();
		list.Add(del);
		return del;
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		foreach (EventDelegate existing in list)
		{
			if (existing != null && existing.mCallback != null && existing.mCallback.Equals(callback)) return existing;
		}
		EventDelegate del = new EventDelegate(callback);
		list.Add(del);
		return del;
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i)
		{
			if (list[i] != null && list[i].mCallback != null && list[i].mCallback.Equals(callback))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}
}
