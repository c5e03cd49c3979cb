// Stand-in for the LeanTween plug-in: local move and rotate tweens of a GameObject, run on the player loop.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LeanTween
{
	static readonly List<LTDescr> s_tweens = new List<LTDescr>();

	static LeanTween()
	{
		EngineLoop.FrameStep += Step;
	}

	// Turns the object's local rotation by `add` degrees around its local axis over `time` seconds.
	public static LTDescr rotateAroundLocal(GameObject gameObject, Vector3 axis, float add, float time)
	{
		Quaternion from = gameObject.transform.localRotation;
		return Add(gameObject, time, (tween, t) =>
		{
			tween.trans.localRotation = from * Quaternion.AngleAxis(add * t, axis);
		});
	}

	public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
	{
		Vector3 from = gameObject.transform.localPosition;
		return Add(gameObject, time, (tween, t) =>
		{
			tween.trans.localPosition = from + (to - from) * t;
		});
	}

	// Tweens the local Euler angles to `to`, each one the short way round.
	public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time)
	{
		Vector3 from = gameObject.transform.localEulerAngles;
		Vector3 change = new Vector3(ShortAngle(from.x, to.x), ShortAngle(from.y, to.y), ShortAngle(from.z, to.z));
		return Add(gameObject, time, (tween, t) =>
		{
			tween.trans.localEulerAngles = from + change * t;
		});
	}

	// Stops every tween of the object where it is.
	public static void cancel(GameObject gameObject)
	{
		s_tweens.RemoveAll(tween => (object)tween.target == (object)gameObject);
	}

	static float ShortAngle(float from, float to)
	{
		float change = (to - from) % 360f;
		if (change > 180f)
		{
			change -= 360f;
		}
		else if (change < -180f)
		{
			change += 360f;
		}
		return change;
	}

	static LTDescr Add(GameObject gameObject, float time, Action<LTDescr, float> apply)
	{
		LTDescr tween = new LTDescr(gameObject, time, apply);
		s_tweens.Add(tween);
		return tween;
	}

	static void Step(float deltaTime)
	{
		foreach (LTDescr tween in s_tweens.ToArray())
		{
			if (!s_tweens.Contains(tween))
			{
				continue;
			}
			if (tween.target == null)
			{
				s_tweens.Remove(tween);
				continue;
			}
			if (tween.Advance(deltaTime))
			{
				s_tweens.Remove(tween);
			}
		}
	}
}

public class LTDescr
{
	internal readonly GameObject target;
	internal readonly Transform trans;
	readonly float m_time;
	readonly Action<LTDescr, float> m_apply;
	float m_passed;
	Func<float, float> m_ease = t => t;

	internal LTDescr(GameObject target, float time, Action<LTDescr, float> apply)
	{
		this.target = target;
		trans = target.transform;
		m_time = time;
		m_apply = apply;
	}

	public LTDescr setEaseOutCubic()
	{
		m_ease = t =>
		{
			t -= 1f;
			return t * t * t + 1f;
		};
		return this;
	}

	// Applies the eased value for the time passed; true when the tween has reached its end.
	internal bool Advance(float deltaTime)
	{
		m_passed += deltaTime;
		float t = m_time > 0f ? Math.Min(1f, m_passed / m_time) : 1f;
		m_apply(this, t >= 1f ? 1f : m_ease(t));
		return t >= 1f;
	}
}
