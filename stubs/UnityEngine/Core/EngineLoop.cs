// Stand-in only (no engine counterpart): the player's frame loop, running MonoBehaviour messages, coroutines, end-of-frame destroys, scene loads and quitting.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly Dictionary<Type, Messages> messages = new Dictionary<Type, Messages>();
		static string pendingScene;
		static LoadSceneMode pendingMode;

		/// <summary>Builds a scene by name; set by the player. SceneManager.LoadScene first destroys the old scene's objects (in Single mode), then calls this.</summary>
		public static Action<string, LoadSceneMode> SceneLoader { get; set; }

		/// <summary>True once Application.Quit went through; the player stops its loop.</summary>
		public static bool QuitRequested { get; private set; }

		/// <summary>Runs one frame: clocks advanced (so Update sees this frame's deltaTime), a pending scene load, Start, trigger messages, Update, coroutines, LateUpdate, end-of-frame coroutines, end-of-frame destroys, then input flags cleared.</summary>
		public static void RunFrame(float deltaTime)
		{
			Time.unscaledDeltaTime = deltaTime;
			Time.deltaTime = deltaTime * Time.timeScale;
			Time.unscaledTime += deltaTime;
			Time.time += Time.deltaTime;
			Time.frameCount++;
			if (pendingScene is not null)
			{
				LoadPendingScene();
			}
			var behaviours = ActiveBehaviours();
			foreach (var mb in behaviours)
			{
				if (!mb.started && mb.awoken && mb.isActiveAndEnabled)
				{
					mb.started = true;
					if (Call(mb, MessagesOf(mb).Start) is IEnumerator routine)
					{
						StartCoroutine(mb, routine);
					}
				}
			}
			Physics.SendTriggers();
			foreach (var mb in behaviours)
			{
				var update = MessagesOf(mb).Update;
				if (update is not null && mb.started && mb.isActiveAndEnabled)
				{
					Call(mb, update);
				}
			}
			StepCoroutines(false);
			foreach (var mb in behaviours)
			{
				var lateUpdate = MessagesOf(mb).LateUpdate;
				if (lateUpdate is not null && mb.started && mb.isActiveAndEnabled)
				{
					Call(mb, lateUpdate);
				}
			}
			StepCoroutines(true);
			while (pendingDestroy.Count > 0)
			{
				var batch = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (var obj in batch)
				{
					DestroyNow(obj);
				}
			}
			objects.RemoveAll(g => g.destroyed);
			coroutines.RemoveAll(c => c.done);
			Input.EndFrame();
		}

		/// <summary>Application.Quit: sends OnApplicationQuit to the active behaviours and sets QuitRequested.</summary>
		public static void Quit()
		{
			QuitRequested = true;
			foreach (var mb in ActiveBehaviours())
			{
				Call(mb, MessagesOf(mb).OnApplicationQuit);
			}
		}

		/// <summary>Sends OnApplicationFocus(focus) to the active behaviours.</summary>
		public static void ApplicationFocus(bool focus)
		{
			foreach (var mb in ActiveBehaviours())
			{
				Call(mb, MessagesOf(mb).OnApplicationFocus, focus);
			}
		}

		/// <summary>Sends OnTriggerEnter or OnTriggerExit, with the other collider, to the behaviours on the collider's object.</summary>
		internal static void SendTrigger(Collider target, Collider other, bool enter)
		{
			foreach (var mb in target.gameObject.components.OfType<MonoBehaviour>().ToArray())
			{
				if (!mb.destroyed && !mb.dying)
				{
					Call(mb, enter ? MessagesOf(mb).OnTriggerEnter : MessagesOf(mb).OnTriggerExit, other);
				}
			}
		}

		/// <summary>Calls the static methods of an assembly marked [RuntimeInitializeOnLoadMethod] with the given load type.</summary>
		public static void RunInitializers(Assembly assembly, RuntimeInitializeLoadType loadType)
		{
			Type[] types;
			try
			{
				types = assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				types = e.Types.Where(t => t is not null).ToArray();
			}
			foreach (var method in types.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
			{
				if (method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == loadType)
				{
					Call(null, method);
				}
			}
		}

		/// <summary>Destroys every object at once (OnDisable, OnDestroy), drops coroutines and pending work, and sets the clocks, input and quit flag back (for tests).</summary>
		public static void Reset()
		{
			foreach (var go in objects.ToArray())
			{
				if (go.transformComp.parentTransform is null)
				{
					DestroyNow(go);
				}
			}
			objects.Clear();
			coroutines.Clear();
			pendingDestroy.Clear();
			pendingScene = null;
			QuitRequested = false;
			Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = 0f;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			Input.Reset();
			SceneManager.SetActive("");
		}

		internal static void QueueSceneLoad(string sceneName, LoadSceneMode mode)
		{
			pendingScene = sceneName;
			pendingMode = mode;
		}

		static void LoadPendingScene()
		{
			var sceneName = pendingScene;
			pendingScene = null;
			if (pendingMode == LoadSceneMode.Single)
			{
				foreach (var go in objects.ToArray())
				{
					if (go.transformComp.parentTransform is null && !go.dontDestroyOnLoad)
					{
						DestroyNow(go);
					}
				}
				objects.RemoveAll(g => g.destroyed);
			}
			SceneManager.SetActive(sceneName);
			SceneLoader?.Invoke(sceneName, pendingMode);
		}

		internal static void Register(GameObject go) => objects.Add(go);

		internal static IEnumerable<GameObject> AllObjects() => objects.Where(g => !g.destroyed);

		/// <summary>Takes a new object out of the scene: it is not found, updated or unloaded, and its components get no messages.</summary>
		internal static GameObject MakeAsset(GameObject go)
		{
			go.isAsset = true;
			objects.Remove(go);
			return go;
		}

		internal static T[] FindObjects<T>() where T : Object
		{
			var list = new List<T>();
			foreach (var go in AllObjects())
			{
				if (go.activeInHierarchy)
				{
					list.AddRange(go is T t ? new[] { t } : go.GetComponents<T>());
				}
			}
			return list.ToArray();
		}

		static List<MonoBehaviour> ActiveBehaviours()
		{
			var list = new List<MonoBehaviour>();
			foreach (var go in objects.ToArray())
			{
				if (!go.destroyed && go.activeInHierarchy)
				{
					list.AddRange(go.components.OfType<MonoBehaviour>());
				}
			}
			return list;
		}

		/// <summary>Brings the behaviours of an object and its children in line with their active and enabled state: Awake on first activation, then OnEnable or OnDisable; coroutines stop on deactivation.</summary>
		internal static void Refresh(GameObject go)
		{
			foreach (var c in go.components.ToArray())
			{
				if (c is MonoBehaviour mb)
				{
					Refresh(mb);
				}
			}
			foreach (var child in go.transformComp.children.ToArray())
			{
				Refresh(child.owner);
			}
		}

		internal static void Refresh(Component component)
		{
			if (component is not MonoBehaviour mb || mb.destroyed || mb.dying || mb.owner.transformComp.root.owner.isAsset)
			{
				return;
			}
			bool active = mb.owner.activeInHierarchy;
			if (active && !mb.awoken)
			{
				mb.awoken = true;
				Call(mb, MessagesOf(mb).Awake);
				if (mb.destroyed || mb.dying)
				{
					return;
				}
			}
			if (mb.awoken && mb.isActiveAndEnabled && !mb.onEnableDone)
			{
				mb.onEnableDone = true;
				Call(mb, MessagesOf(mb).OnEnable);
			}
			else if (mb.onEnableDone && !mb.isActiveAndEnabled)
			{
				mb.onEnableDone = false;
				Call(mb, MessagesOf(mb).OnDisable);
			}
			if (!mb.owner.activeInHierarchy)
			{
				StopCoroutines(mb, c => true);
			}
		}

		internal static void QueueDestroy(Object obj)
		{
			if (obj && !obj.destroyQueued)
			{
				obj.destroyQueued = true;
				pendingDestroy.Add(obj);
			}
		}

		/// <summary>Destroys an object now: OnDisable then OnDestroy for its behaviours (and its children's), then it equals null.</summary>
		internal static void DestroyNow(Object obj)
		{
			if (!obj || obj.dying)
			{
				return;
			}
			if (obj is GameObject go)
			{
				var tree = new List<GameObject>();
				Collect(go, tree);
				foreach (var g in tree)
				{
					g.dying = true;
					g.components.ForEach(c => c.dying = true);
				}
				foreach (var mb in tree.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray())
				{
					Finish(mb);
				}
				go.transformComp.parentTransform?.children.Remove(go.transformComp);
				foreach (var g in tree)
				{
					g.components.ForEach(c => c.destroyed = true);
					g.destroyed = true;
				}
			}
			else if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
			}
			else if (obj is Component c)
			{
				c.dying = true;
				if (c is MonoBehaviour mb)
				{
					Finish(mb);
				}
				c.owner.components.Remove(c);
				c.destroyed = true;
			}
			else
			{
				obj.destroyed = true;
			}
		}

		static void Collect(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (var child in go.transformComp.children)
			{
				Collect(child.owner, tree);
			}
		}

		static void Finish(MonoBehaviour mb)
		{
			if (mb.onEnableDone)
			{
				mb.onEnableDone = false;
				Call(mb, MessagesOf(mb).OnDisable);
			}
			if (mb.awoken)
			{
				Call(mb, MessagesOf(mb).OnDestroy);
			}
			StopCoroutines(mb, c => true);
		}

		/// <summary>Starts a coroutine, running it at once up to its first yield.</summary>
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine is null || !owner.owner.activeInHierarchy)
			{
				Debug.LogError(routine is null ? "Coroutine routine is null." : "Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(owner, routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (var co in coroutines)
			{
				if (co.owner == (object)owner && !co.done && match(co))
				{
					co.done = true;
				}
			}
		}

		static void StepCoroutines(bool endOfFrame)
		{
			foreach (var co in coroutines.ToArray())
			{
				if (co.done || co.atEndOfFrame != endOfFrame || (!endOfFrame && co.steppedFrame == Time.frameCount))
				{
					continue;
				}
				bool ready = co.waitingOn switch
				{
					Coroutine other => other.done,
					AsyncOperation op => op.isDone,
					_ => co.resumeTime <= Time.time
				};
				if (ready)
				{
					Step(co);
				}
			}
		}

		/// <summary>Advances a coroutine to its next yield and records what it waits for; nested enumerators run in place.</summary>
		static void Step(Coroutine co)
		{
			co.steppedFrame = Time.frameCount;
			co.waitingOn = null;
			co.atEndOfFrame = false;
			co.resumeTime = 0f;
			while (!co.done)
			{
				var top = co.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					co.done = true;
					return;
				}
				if (!moved)
				{
					co.stack.Pop();
					co.done = co.stack.Count == 0;
					continue;
				}
				switch (top.Current)
				{
					case WaitForSeconds wait:
						co.resumeTime = Time.time + wait.seconds;
						return;
					case WaitForEndOfFrame:
						co.atEndOfFrame = true;
						return;
					case Coroutine or AsyncOperation:
						co.waitingOn = top.Current;
						return;
					case IEnumerator nested:
						co.stack.Push(nested);
						continue;
					default:
						return;
				}
			}
		}

		static object Call(object target, MethodInfo method, params object[] args)
		{
			if (method is null)
			{
				return null;
			}
			try
			{
				return method.Invoke(target, args.Length == 0 ? null : args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}

		static Messages MessagesOf(MonoBehaviour mb)
		{
			var type = mb.GetType();
			if (!messages.TryGetValue(type, out var m))
			{
				messages[type] = m = new Messages(type);
			}
			return m;
		}

		/// <summary>The message methods a behaviour type declares, found by name (private ones too).</summary>
		sealed class Messages
		{
			public readonly MethodInfo Awake, Start, Update, LateUpdate, OnEnable, OnDisable, OnDestroy, OnApplicationQuit, OnApplicationFocus, OnTriggerEnter, OnTriggerExit;

			public Messages(Type type)
			{
				Awake = Find(type, "Awake");
				Start = Find(type, "Start");
				Update = Find(type, "Update");
				LateUpdate = Find(type, "LateUpdate");
				OnEnable = Find(type, "OnEnable");
				OnDisable = Find(type, "OnDisable");
				OnDestroy = Find(type, "OnDestroy");
				OnApplicationQuit = Find(type, "OnApplicationQuit");
				OnApplicationFocus = Find(type, "OnApplicationFocus", typeof(bool));
				OnTriggerEnter = Find(type, "OnTriggerEnter", typeof(Collider));
				OnTriggerExit = Find(type, "OnTriggerExit", typeof(Collider));
			}

			static MethodInfo Find(Type type, string name, params Type[] parameters)
			{
				for (var t = type; t is not null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					var m = t.GetMethod(name, InstanceMembers, null, parameters, null);
					if (m is not null)
					{
						return m;
					}
				}
				return null;
			}
		}
	}
}
