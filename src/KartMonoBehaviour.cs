/*
 * Adds Invoke, InvokeRepeating, CancelInvoke and IsInvoking overloads that take a delegate and
 * pass only its method name to the string-based versions.
 */
using System;
using UnityEngine;

public class KartMonoBehaviour : MonoBehaviour
{
	public void Invoke (Action func, float time)
	{
		Invoke (func.Method.Name, time);
	}

	public void InvokeRepeating (Action function, float time, float repeatRate)
	{
		InvokeRepeating (function.Method.Name, time, repeatRate);
	}

	public void CancelInvoke (Action function)
	{
		CancelInvoke (function.Method.Name);
	}

	public bool IsInvoking (Action function)
	{
		return IsInvoking (function.Method.Name);
	}
}
