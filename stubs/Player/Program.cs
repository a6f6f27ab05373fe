// Stand-in for the engine's player: builds each scene's objects, loads LaunchScene (or the scene named by --first-scene, as the editor plays one scene), runs the frame loop and gives the game the input named on the command line; draws nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RalsaNo;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Player
{
	public static class Program
	{
		const float FrameSeconds = 1f / 30f;
		const int MaxWaitFrames = 3000;

		/// <summary>The scripts that each scene holds, one root object each; their references are filled by SerializedReferences.</summary>
		static readonly Dictionary<string, Type[][]> scenes = new Dictionary<string, Type[][]>
		{
			["LaunchScene"] = new[] { new[] { typeof(Camera) }, new[] { typeof(EventSystem) }, new[] { typeof(LaunchSceneScript), typeof(GoogleAnalyticsV4) } },
			["TitleScene"] = new[] { new[] { typeof(Camera) }, new[] { typeof(EventSystem) }, new[] { typeof(TitleScreenMenuScript) } },
			["StoryScene"] = new[] { new[] { typeof(Camera) }, new[] { typeof(EventSystem) }, new[] { typeof(StoryScreenScript) } },
			["GameScene"] = new[] { new[] { typeof(Camera), typeof(CameraScript) }, new[] { typeof(EventSystem) }, new[] { typeof(Camera), typeof(MinimapCameraScript) }, new[] { typeof(SystemsManager), typeof(GameStarterScript) } },
		};

		public static int Main(string[] args)
		{
			EngineLoop.SceneLoader = BuildScene;
			var game = typeof(LaunchSceneScript).Assembly;
			EngineLoop.RunInitializers(game, RuntimeInitializeLoadType.AfterAssembliesLoaded);
			EngineLoop.RunInitializers(game, RuntimeInitializeLoadType.BeforeSceneLoad);
			int first = args.Length > 1 && args[0] == "--first-scene" ? 2 : 0;
			SceneManager.LoadScene(first > 0 ? args[1] : "LaunchScene");
			Frames(1);
			EngineLoop.RunInitializers(game, RuntimeInitializeLoadType.AfterSceneLoad);
			for (int i = first; i < args.Length && !EngineLoop.QuitRequested; i++)
			{
				switch (args[i])
				{
					case "--frames":
						Frames(int.Parse(args[++i], CultureInfo.InvariantCulture));
						break;
					case "--seconds":
						Frames((int)(float.Parse(args[++i], CultureInfo.InvariantCulture) / FrameSeconds));
						break;
					case "--scene":
						string scene = args[++i];
						if (!WaitFor(() => SceneManager.GetActiveScene().name == scene))
						{
							return Fail("scene " + scene + " was not loaded");
						}
						break;
					case "--click":
						string name = args[++i];
						GameObject target = null;
						if (!WaitFor(() => (target = Find(name)) != null))
						{
							return Fail("nothing to click named " + name);
						}
						Click(target);
						break;
					case "--type":
						string field = args[++i], text = args[++i];
						GameObject input = null;
						if (!WaitFor(() => (input = Find(field)) != null))
						{
							return Fail("no text field named " + field);
						}
						input.GetComponentInChildren<TMP_InputField>().text = text;
						break;
					case "--key":
						var key = Enum.Parse<KeyCode>(args[++i], true);
						Input.SetKey(key, true);
						Frames(1);
						Input.SetKey(key, false);
						Frames(1);
						break;
					case "--quit":
						Application.Quit();
						break;
				}
			}
			if (!EngineLoop.QuitRequested)
			{
				Application.Quit();
			}
			Debug.Log("Player stopped after frame " + Time.frameCount);
			return 0;
		}

		public static void BuildScene(string sceneName, LoadSceneMode mode)
		{
			if (!scenes.TryGetValue(sceneName, out var roots))
			{
				Debug.LogError("The player has no scene named " + sceneName);
				return;
			}
			Debug.Log("Player: building scene " + sceneName);
			foreach (var types in roots)
			{
				var root = SerializedReferences.Build(types.Last().Name, types.Any(SerializedReferences.IsUi), false, types);
				if (types.Contains(typeof(Camera)))
				{
					root.tag = types.Contains(typeof(MinimapCameraScript)) ? "MinimapCam" : "MainCamera";
				}
			}
		}

		static void Frames(int count)
		{
			for (int i = 0; i < count && !EngineLoop.QuitRequested; i++)
			{
				EngineLoop.RunFrame(FrameSeconds);
			}
		}

		static bool WaitFor(Func<bool> condition)
		{
			for (int i = 0; i < MaxWaitFrames && !EngineLoop.QuitRequested; i++)
			{
				if (condition())
				{
					return true;
				}
				Frames(1);
			}
			return condition();
		}

		static GameObject Find(string name)
		{
			return UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
				.FirstOrDefault(go => go.name == name && go.activeInHierarchy && SerializedReferences.InScene(go));
		}

		/// <summary>A left click: every click handler on the object hears it, as the event system would tell them.</summary>
		static void Click(GameObject target)
		{
			Debug.Log("Player: click " + target.name);
			var click = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
			foreach (var handler in target.GetComponents<IPointerClickHandler>())
			{
				handler.OnPointerClick(click);
			}
			Frames(1);
		}

		static int Fail(string why)
		{
			Debug.LogError("Player: " + why);
			return 1;
		}
	}
}
