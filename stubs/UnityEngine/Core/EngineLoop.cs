// Stand-in for the engine's player loop (not a Unity API): the start program and the tests step it frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		// Physics integrates rigidbodies and sends trigger/collision messages here, once per fixed step.
		internal static event Action<float> PhysicsStep;

		// Per-frame work of the other stand-ins (video time, WWW completion, async loads, tweens), before Update.
		internal static event Action<float> FrameStep;

		static readonly List<GameObject> s_gameObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<ScriptableObject> s_scriptableObjects = new List<ScriptableObject>();
		static readonly List<MonoBehaviour> s_startQueue = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
		static readonly List<PendingDestroy> s_pendingDestroys = new List<PendingDestroy>();
		static readonly Dictionary<(Type, string, Type), MethodInfo> s_messageCache = new Dictionary<(Type, string, Type), MethodInfo>();
		static int s_fixedStepCount;
		static bool s_inEndOfFrame;
		static bool s_stepping;

		class InvokeEntry
		{
			public MonoBehaviour owner;
			public string methodName;
			public float time;
			public float repeatRate;
		}

		struct PendingDestroy
		{
			public Object target;
			public float time;
		}

		// Set by Application.Quit(); the start program stops stepping when it sees it.
		public static bool quitRequested { get; internal set; }

		// The last exception a script callback threw (it is also logged, as the engine does).
		public static Exception lastException { get; private set; }

		// ---- stepping ----

		// One frame: fixed steps (FixedUpdate, physics, WaitForFixedUpdate), FrameStep, Start, Update, coroutines,
		// Invoke, LateUpdate, WaitForEndOfFrame, then the Destroy calls that are due.
		public static void Step(float deltaTime)
		{
			if (s_stepping)
			{
				return;
			}
			s_stepping = true;
			try
			{
				if (deltaTime < 0f)
				{
					deltaTime = 0f;
				}
				Time.s_frameCount++;
				Time.s_unscaledDeltaTime = deltaTime;
				Time.s_unscaledTime += deltaTime;
				// Real time since startup grows by the given frame delta here, not by the wall
				// clock as Unity's does.
				Time.s_realtimeSinceStartup += deltaTime;
				// The frame delta is not capped, and RunFixedSteps runs as many fixed steps as the
				// time gained needs; Unity limits both by Time.maximumDeltaTime.
				Time.s_deltaTime = deltaTime * Time.timeScale;
				Time.s_time += Time.s_deltaTime;

				RunStarts();
				RunFixedSteps();
				Raise(FrameStep, Time.s_deltaTime);
				RunStarts();
				CallOnAll("Update");
				RunCoroutines(CoroutinePhase.Frame);
				RunInvokes();
				CallOnAll("LateUpdate");
				s_inEndOfFrame = true;
				RunCoroutines(CoroutinePhase.EndOfFrame);
				s_inEndOfFrame = false;
				RunPendingDestroys();
			}
			finally
			{
				s_inEndOfFrame = false;
				Time.s_inFixedStep = false;
				s_stepping = false;
			}
		}

		// Steps frames of deltaTime until that much game time passed.
		public static void Run(float seconds, float deltaTime)
		{
			if (deltaTime <= 0f)
			{
				throw new ArgumentException("deltaTime must be positive", nameof(deltaTime));
			}
			int frames = Math.Max(1, (int)Math.Ceiling(seconds / deltaTime - 1e-4));
			for (int i = 0; i < frames; i++)
			{
				Step(deltaTime);
			}
		}

		// Destroys every object at once and resets Time (for tests).
		public static void Reset()
		{
			foreach (GameObject go in s_gameObjects.ToArray())
			{
				if (go.IsAlive && (object)go.transform.parent == null)
				{
					DestroyNow(go);
				}
			}
			foreach (ScriptableObject so in s_scriptableObjects.ToArray())
			{
				DestroyNow(so);
			}
			Resources.ClearProvided();
			s_gameObjects.Clear();
			s_behaviours.Clear();
			s_scriptableObjects.Clear();
			s_startQueue.Clear();
			s_coroutines.Clear();
			s_invokes.Clear();
			s_pendingDestroys.Clear();
			s_fixedStepCount = 0;
			s_inEndOfFrame = false;
			quitRequested = false;
			lastException = null;
			Time.ResetAll();
		}

		// Destroys every root object not marked DontDestroyOnLoad (SceneManager calls it).
		internal static void UnloadScene()
		{
			foreach (GameObject go in s_gameObjects.ToArray())
			{
				if (go.IsAlive && (object)go.transform.parent == null && !go.m_dontDestroyOnLoad)
				{
					DestroyNow(go);
				}
			}
		}

		static void RunFixedSteps()
		{
			float fixedDelta = Time.fixedDeltaTime;
			while (Time.s_fixedTime + fixedDelta <= Time.s_time + 1e-5f)
			{
				Time.s_fixedTime += fixedDelta;
				Time.s_fixedUnscaledTime += Time.timeScale > 0f ? fixedDelta / Time.timeScale : 0f;
				s_fixedStepCount++;
				Time.s_inFixedStep = true;
				try
				{
					CallOnAll("FixedUpdate");
					Raise(PhysicsStep, fixedDelta);
					RunCoroutines(CoroutinePhase.FixedUpdate);
				}
				finally
				{
					Time.s_inFixedStep = false;
				}
				fixedDelta = Time.fixedDeltaTime;
			}
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 100 && s_startQueue.Count > 0; pass++)
			{
				MonoBehaviour[] queue = s_startQueue.ToArray();
				s_startQueue.Clear();
				foreach (MonoBehaviour behaviour in queue)
				{
					behaviour.m_startQueued = false;
					if (behaviour.m_startCalled || !behaviour.IsAlive || !behaviour.isActiveAndEnabled)
					{
						continue;
					}
					behaviour.m_startCalled = true;
					MethodInfo start = FindMessage(behaviour.GetType(), "Start", null);
					if (start == null)
					{
						continue;
					}
					object result = Guard(behaviour, start, null);
					IEnumerator routine = result as IEnumerator;
					if (routine != null && behaviour.IsAlive && behaviour.gameObject.activeInHierarchy)
					{
						StartCoroutine(behaviour, routine, "Start");
					}
				}
			}
		}

		static void CallOnAll(string message)
		{
			foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
			{
				if (!behaviour.IsAlive || !behaviour.m_startCalled || !behaviour.m_enabled
					|| !behaviour.gameObject.activeInHierarchy)
				{
					continue;
				}
				MethodInfo method = FindMessage(behaviour.GetType(), message, null);
				if (method != null)
				{
					Guard(behaviour, method, null);
				}
			}
		}

		// Sends a message (with an optional argument) to every live script, e.g. OnApplicationQuit or OnApplicationPause.
		internal static void SendToAll(string message, object argument)
		{
			foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
			{
				if (behaviour.IsAlive)
				{
					CallMessage(behaviour, message, argument);
				}
			}
		}

		// ---- registries and finders ----

		internal static void RegisterGameObject(GameObject go)
		{
			s_gameObjects.Add(go);
		}

		internal static void RegisterBehaviour(MonoBehaviour behaviour)
		{
			s_behaviours.Add(behaviour);
		}

		internal static void RegisterScriptableObject(ScriptableObject so)
		{
			s_scriptableObjects.Add(so);
		}

		// Makes an object tree (or a ScriptableObject) an asset: out of the registries, so the loop, the finders,
		// physics and a scene load no longer see it (Resources.Provide).
		internal static void TakeOutOfScene(GameObject go, ScriptableObject so)
		{
			s_scriptableObjects.Remove(so);
			if ((object)go == null)
			{
				return;
			}
			List<GameObject> tree = new List<GameObject>();
			CollectTree(go, tree);
			foreach (GameObject node in tree)
			{
				s_gameObjects.Remove(node);
				foreach (Component component in node.m_components)
				{
					PhysicsWorld.Forget(component);
					MonoBehaviour behaviour = component as MonoBehaviour;
					if ((object)behaviour != null)
					{
						ForgetBehaviour(behaviour);
					}
				}
			}
		}

		internal static IEnumerable<GameObject> LiveGameObjects()
		{
			foreach (GameObject go in s_gameObjects.ToArray())
			{
				if (go.IsAlive)
				{
					yield return go;
				}
			}
		}

		// Live objects of a type: GameObjects and components (only of active objects unless includeInactive),
		// and ScriptableObjects. Resources.FindObjectsOfTypeAll can use includeInactive = true.
		internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
		{
			if (type == null)
			{
				yield break;
			}
			// Only registered objects are walked, so a tree or ScriptableObject taken out by
			// TakeOutOfScene is never returned, even with includeInactive, whereas Unity's
			// Resources.FindObjectsOfTypeAll also returns loaded assets.
			foreach (GameObject go in s_gameObjects.ToArray())
			{
				if (!go.IsAlive || (!includeInactive && !go.activeInHierarchy))
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					yield return go;
				}
				foreach (Component component in go.m_components.ToArray())
				{
					if (component.IsAlive && type.IsInstanceOfType(component))
					{
						yield return component;
					}
				}
			}
			foreach (ScriptableObject so in s_scriptableObjects.ToArray())
			{
				if (so.IsAlive && type.IsInstanceOfType(so))
				{
					yield return so;
				}
			}
		}

		// ---- activation (Awake, OnEnable, OnDisable) ----

		// Brings the scripts of an object and its children in line with its activeInHierarchy.
		internal static void RefreshActivation(GameObject go)
		{
			if (!go.IsAlive)
			{
				return;
			}
			foreach (Component component in go.m_components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if ((object)behaviour != null)
				{
					RefreshBehaviour(behaviour);
				}
			}
			foreach (Transform child in go.transform.m_children.ToArray())
			{
				if ((object)child.gameObject != null)
				{
					RefreshActivation(child.gameObject);
				}
			}
		}

		internal static void RefreshBehaviour(MonoBehaviour behaviour)
		{
			if (!behaviour.IsAlive)
			{
				return;
			}
			bool active = behaviour.gameObject.activeInHierarchy;
			if (active && !behaviour.m_awakeCalled)
			{
				behaviour.m_awakeCalled = true;
				CallMessage(behaviour, "Awake", null);
				if (!behaviour.IsAlive)
				{
					return;
				}
				active = behaviour.gameObject.activeInHierarchy;
			}
			bool wantEnabled = active && behaviour.m_enabled && behaviour.m_awakeCalled;
			if (wantEnabled && !behaviour.m_enableCalled)
			{
				behaviour.m_enableCalled = true;
				if (!behaviour.m_startCalled && !behaviour.m_startQueued)
				{
					behaviour.m_startQueued = true;
					s_startQueue.Add(behaviour);
				}
				CallMessage(behaviour, "OnEnable", null);
			}
			else if (!wantEnabled && behaviour.m_enableCalled)
			{
				behaviour.m_enableCalled = false;
				CallMessage(behaviour, "OnDisable", null);
			}
			if (behaviour.IsAlive && !behaviour.gameObject.activeInHierarchy)
			{
				StopCoroutines(behaviour, c => true);
			}
		}

		// ---- destruction ----

		internal static void ScheduleDestroy(Object target, float delay)
		{
			if (!target.IsAlive)
			{
				return;
			}
			PendingDestroy pending;
			pending.target = target;
			pending.time = Time.s_time + Math.Max(0f, delay);
			s_pendingDestroys.Add(pending);
		}

		static void RunPendingDestroys()
		{
			if (s_pendingDestroys.Count == 0)
			{
				return;
			}
			List<Object> due = new List<Object>();
			for (int i = 0; i < s_pendingDestroys.Count; i++)
			{
				if (s_pendingDestroys[i].time <= Time.s_time + 1e-5f)
				{
					due.Add(s_pendingDestroys[i].target);
					s_pendingDestroys.RemoveAt(i);
					i--;
				}
			}
			foreach (Object target in due)
			{
				DestroyNow(target);
			}
		}

		internal static void DestroyNow(Object target)
		{
			if ((object)target == null || target.m_destroyed)
			{
				return;
			}
			GameObject go = target as GameObject;
			if ((object)go != null)
			{
				DestroyGameObject(go);
				return;
			}
			Transform transform = target as Transform;
			if ((object)transform != null)
			{
				if ((object)transform.gameObject != null && !transform.gameObject.m_destroyed)
				{
					Debug.LogError("Destroying the Transform component of " + transform.name + " is not permitted; destroy the GameObject instead.");
					return;
				}
				transform.m_destroyed = true;
				return;
			}
			Component component = target as Component;
			if ((object)component != null)
			{
				DestroyComponent(component);
				return;
			}
			target.m_destroyed = true;
			ScriptableObject so = target as ScriptableObject;
			if ((object)so != null)
			{
				CallMessage(so, "OnDisable", null);
				CallMessage(so, "OnDestroy", null);
				s_scriptableObjects.Remove(so);
			}
		}

		static void DestroyComponent(Component component)
		{
			if (component.m_destroyed)
			{
				return;
			}
			MonoBehaviour behaviour = component as MonoBehaviour;
			if ((object)behaviour != null && (object)behaviour.gameObject != null)
			{
				if (behaviour.m_enableCalled)
				{
					behaviour.m_enableCalled = false;
					CallMessage(behaviour, "OnDisable", null);
				}
				if (behaviour.m_awakeCalled && !behaviour.m_destroyed)
				{
					CallMessage(behaviour, "OnDestroy", null);
				}
			}
			if (component.m_destroyed)
			{
				return;
			}
			component.m_destroyed = true;
			if ((object)component.m_gameObject != null)
			{
				component.m_gameObject.m_components.Remove(component);
			}
			if ((object)behaviour != null)
			{
				ForgetBehaviour(behaviour);
			}
		}

		static void ForgetBehaviour(MonoBehaviour behaviour)
		{
			s_behaviours.Remove(behaviour);
			s_startQueue.Remove(behaviour);
			s_coroutines.RemoveAll(c => c.m_owner == behaviour);
			s_invokes.RemoveAll(e => e.owner == behaviour);
		}

		static void DestroyGameObject(GameObject go)
		{
			if (go.m_destroyed)
			{
				return;
			}
			List<GameObject> tree = new List<GameObject>();
			CollectTree(go, tree);
			// OnDisable over the tree, then OnDestroy; the objects are still alive while these run.
			foreach (GameObject member in tree)
			{
				foreach (Component component in member.m_components.ToArray())
				{
					MonoBehaviour behaviour = component as MonoBehaviour;
					if ((object)behaviour != null && behaviour.m_enableCalled && !behaviour.m_destroyed)
					{
						behaviour.m_enableCalled = false;
						CallMessage(behaviour, "OnDisable", null);
					}
				}
			}
			foreach (GameObject member in tree)
			{
				foreach (Component component in member.m_components.ToArray())
				{
					MonoBehaviour behaviour = component as MonoBehaviour;
					if ((object)behaviour != null && behaviour.m_awakeCalled && !behaviour.m_destroyed)
					{
						CallMessage(behaviour, "OnDestroy", null);
					}
				}
			}
			if (go.m_destroyed)
			{
				return;
			}
			go.transform.LinkParent(null);
			foreach (GameObject member in tree)
			{
				foreach (Component component in member.m_components)
				{
					component.m_destroyed = true;
					MonoBehaviour behaviour = component as MonoBehaviour;
					if ((object)behaviour != null)
					{
						ForgetBehaviour(behaviour);
					}
				}
				member.m_destroyed = true;
				s_gameObjects.Remove(member);
			}
		}

		static void CollectTree(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.transform.m_children)
			{
				CollectTree(child.gameObject, tree);
			}
		}

		// ---- messages ----

		// Finds a script method by name at any access level, as the engine does: one taking the argument's type
		// when an argument is given, else one without parameters.
		internal static MethodInfo FindMessage(Type type, string name, object argument)
		{
			(Type, string, Type) key = (type, name, argument == null ? null : argument.GetType());
			MethodInfo found;
			lock (s_messageCache)
			{
				if (s_messageCache.TryGetValue(key, out found))
				{
					return found;
				}
			}
			MethodInfo withArgument = null;
			MethodInfo withoutArgument = null;
			for (Type current = type; current != null && current != typeof(Object); current = current.BaseType)
			{
				foreach (MethodInfo method in current.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (method.Name != name || method.IsGenericMethodDefinition)
					{
						continue;
					}
					ParameterInfo[] parameters = method.GetParameters();
					if (parameters.Length == 0 && withoutArgument == null)
					{
						withoutArgument = method;
					}
					else if (parameters.Length == 1 && withArgument == null)
					{
						if (argument != null && parameters[0].ParameterType.IsInstanceOfType(argument))
						{
							withArgument = method;
						}
					}
				}
				if (withArgument != null || (withoutArgument != null && argument == null))
				{
					break;
				}
			}
			found = withArgument ?? withoutArgument;
			lock (s_messageCache)
			{
				s_messageCache[key] = found;
			}
			return found;
		}

		internal static bool CallMessage(Object target, string message)
		{
			return CallMessage(target, message, null);
		}

		internal static bool CallMessage(Object target, string message, object argument)
		{
			MethodInfo method = FindMessage(target.GetType(), message, argument);
			if (method == null)
			{
				return false;
			}
			object[] args = null;
			if (method.GetParameters().Length == 1)
			{
				Type parameterType = method.GetParameters()[0].ParameterType;
				object value = argument;
				if (value == null && parameterType.IsValueType)
				{
					value = Activator.CreateInstance(parameterType);
				}
				args = new object[] { value };
			}
			Guard(target, method, args);
			return true;
		}

		// SendMessage on one object: every script of it (enabled or not) that has the method.
		internal static bool SendMessageTo(GameObject go, string methodName, object value)
		{
			if (!go.IsAlive || !go.activeInHierarchy)
			{
				return false;
			}
			bool received = false;
			foreach (Component component in go.m_components.ToArray())
			{
				if (component is MonoBehaviour && component.IsAlive)
				{
					received |= CallMessage(component, methodName, value);
				}
			}
			return received;
		}

		static object Guard(object target, MethodInfo method, object[] args)
		{
			try
			{
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				ReportException(e.InnerException ?? e);
				return null;
			}
		}

		// Calls each handler on its own, so one that throws does not stop the others.
		static void Raise(Action<float> handlers, float deltaTime)
		{
			if (handlers == null)
			{
				return;
			}
			foreach (Action<float> handler in handlers.GetInvocationList())
			{
				try
				{
					handler(deltaTime);
				}
				catch (Exception e)
				{
					ReportException(e);
				}
			}
		}

		static void ReportException(Exception e)
		{
			lastException = e;
			Debug.LogException(e);
		}

		// ---- coroutines ----

		enum CoroutinePhase
		{
			Frame,
			FixedUpdate,
			EndOfFrame
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine coroutine = new Coroutine(owner, routine, methodName);
			s_coroutines.Add(coroutine);
			Advance(coroutine);
			return coroutine;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			for (int i = 0; i < s_coroutines.Count; i++)
			{
				Coroutine coroutine = s_coroutines[i];
				if (coroutine.m_owner == owner && match(coroutine))
				{
					coroutine.m_done = true;
					s_coroutines.RemoveAt(i);
					i--;
				}
			}
		}

		static void RunCoroutines(CoroutinePhase phase)
		{
			foreach (Coroutine coroutine in s_coroutines.ToArray())
			{
				if (coroutine.m_done)
				{
					continue;
				}
				if (!coroutine.m_owner.IsAlive)
				{
					Finish(coroutine);
					continue;
				}
				if (IsReady(coroutine, phase))
				{
					Advance(coroutine);
				}
			}
		}

		static bool IsReady(Coroutine coroutine, CoroutinePhase phase)
		{
			object waitFor = coroutine.m_waitFor;
			if (waitFor is WaitForEndOfFrame)
			{
				return phase == CoroutinePhase.EndOfFrame && coroutine.m_waitFrame < Time.s_frameCount
					|| phase == CoroutinePhase.EndOfFrame && coroutine.m_waitFrame == Time.s_frameCount && !coroutine.m_setInEndOfFrame;
			}
			if (waitFor is WaitForFixedUpdate)
			{
				return phase == CoroutinePhase.FixedUpdate && coroutine.m_waitFixedStep < s_fixedStepCount;
			}
			if (phase != CoroutinePhase.Frame || coroutine.m_waitFrame >= Time.s_frameCount)
			{
				return false;
			}
			if (waitFor == null)
			{
				return true;
			}
			if (waitFor is WaitForSeconds)
			{
				return Time.s_time >= coroutine.m_resumeTime - 1e-5f;
			}
			CustomYieldInstruction custom = waitFor as CustomYieldInstruction;
			if (custom != null)
			{
				try
				{
					return !custom.keepWaiting;
				}
				catch (Exception e)
				{
					ReportException(e);
					Finish(coroutine);
					return false;
				}
			}
			AsyncOperation operation = waitFor as AsyncOperation;
			if (operation != null)
			{
				return operation.isDone;
			}
			Coroutine other = waitFor as Coroutine;
			if (other != null)
			{
				return other.m_done;
			}
			return true;
		}

		// Runs the coroutine until its next yield (nested enumerators run in place).
		static void Advance(Coroutine coroutine)
		{
			while (!coroutine.m_done)
			{
				if (coroutine.m_stack.Count == 0)
				{
					Finish(coroutine);
					return;
				}
				IEnumerator top = coroutine.m_stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					ReportException(e);
					Finish(coroutine);
					return;
				}
				if (coroutine.m_done)
				{
					return;
				}
				if (!moved)
				{
					coroutine.m_stack.Pop();
					continue;
				}
				object current = top.Current;
				IEnumerator nested = current as IEnumerator;
				if (nested != null && !(current is CustomYieldInstruction))
				{
					coroutine.m_stack.Push(nested);
					continue;
				}
				coroutine.m_waitFor = current;
				coroutine.m_waitFrame = Time.s_frameCount;
				coroutine.m_waitFixedStep = s_fixedStepCount;
				coroutine.m_setInEndOfFrame = s_inEndOfFrame;
				WaitForSeconds seconds = current as WaitForSeconds;
				if (seconds != null)
				{
					coroutine.m_resumeTime = Time.s_time + seconds.m_Seconds;
				}
				return;
			}
		}

		static void Finish(Coroutine coroutine)
		{
			coroutine.m_done = true;
			s_coroutines.Remove(coroutine);
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float repeatRate)
		{
			if (FindMessage(owner.GetType(), methodName, null) == null)
			{
				Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + methodName + " couldn't be called.");
				return;
			}
			InvokeEntry entry = new InvokeEntry();
			entry.owner = owner;
			entry.methodName = methodName;
			entry.time = Time.time + Math.Max(0f, time);
			entry.repeatRate = repeatRate;
			s_invokes.Add(entry);
		}

		internal static void CancelInvoke(MonoBehaviour owner, string methodName)
		{
			s_invokes.RemoveAll(e => e.owner == owner && (methodName == null || e.methodName == methodName));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string methodName)
		{
			return s_invokes.Exists(e => e.owner == owner && (methodName == null || e.methodName == methodName));
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry entry in s_invokes.ToArray())
			{
				if (!s_invokes.Contains(entry) || Time.s_time < entry.time - 1e-5f)
				{
					continue;
				}
				if (!entry.owner.IsAlive)
				{
					s_invokes.Remove(entry);
					continue;
				}
				if (entry.repeatRate > 0f)
				{
					entry.time += entry.repeatRate;
				}
				else
				{
					s_invokes.Remove(entry);
				}
				CallMessage(entry.owner, entry.methodName, null);
			}
		}
	}
}
