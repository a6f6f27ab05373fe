// Stand-in for the engine's player: builds each scene's objects, loads LaunchScene (or the scene named by --first-scene, as the editor plays one scene), runs the frame loop and gives the game the input named on the command line; draws nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Infrastructure;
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

		/// <summary>A root object of a scene: its scripts, its name (the last script's by default) and the designer's values set before it wakes.</summary>
		public sealed class Root
		{
			public Type[] Types;
			public string Name;
			public Action<GameObject> Setup;

			public Root(params Type[] types)
			{
				Types = types;
				Name = types.Last().Name;
			}
		}

		/// <summary>The root objects that each scene holds; their references are filled by SerializedReferences.</summary>
		static readonly Dictionary<string, Root[]> scenes = new Dictionary<string, Root[]>
		{
			["LaunchScene"] = new[] { new Root(typeof(Camera), typeof(AudioListener)), new Root(typeof(EventSystem)), new Root(typeof(LaunchSceneScript), typeof(GoogleAnalyticsV4)) },
			["TitleScene"] = new[]
			{
				new Root(typeof(Camera), typeof(AudioListener)), new Root(typeof(EventSystem)),
				Ref("windowsParent", "windows-parent", typeof(RectTransform)), Ref("hoverParent", "hover-parent", typeof(RectTransform)),
				Ref("musicPlayer", "music-player", typeof(AudioSource)), Ref("ambSrcEnv", "amb-src-env", typeof(AudioSource)),
				new Root(typeof(TitleScreenMenuScript)),
			},
			["StoryScene"] = new[] { new Root(typeof(Camera), typeof(AudioListener)), new Root(typeof(EventSystem)), new Root(typeof(StoryScreenScript)) },
			["GameScene"] = new[]
			{
				new Root(typeof(Camera), typeof(AudioListener), typeof(CameraScript)) { Setup = go => { go.transform.position = new Vector3(0f, 30f, -20f); go.transform.rotation = Quaternion.Euler(55f, 0f, 0f); } },
				new Root(typeof(EventSystem)), new Root(typeof(Camera), typeof(MinimapCameraScript)),
				Ref("windowsParent", "windows-parent", typeof(RectTransform)), Ref("hoverParent", "hover-parent", typeof(RectTransform)), Ref("mgmgGrid", "mgmg-grid"),
				Ref("musicPlayer", "music-player", typeof(AudioSource)), Ref("ambSrcEnv", "amb-src-env", typeof(AudioSource)),
				new Root(typeof(RectTransform), typeof(LoadingScreenScript)) { Name = "loadingPanel" },
				new Root(typeof(SystemsManager), typeof(GameStarterScript)),
			},
		};

		/// <summary>An object that the game finds by key (GameObjRefSetter); the windows parent holds the two-windows container as its first child.</summary>
		static Root Ref(string name, string key, params Type[] types)
		{
			return new Root(types.Append(typeof(GameObjRefSetter)).ToArray())
			{
				Name = name,
				Setup = go =>
				{
					typeof(GameObjRefSetter).GetField("key", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(go.GetComponent<GameObjRefSetter>(), key);
					if (key == "windows-parent")
					{
						SerializedReferences.Build(nameof(TwoWindowsContainerScript), true, false, typeof(TwoWindowsContainerScript)).transform.SetParent(go.transform, false);
					}
				},
			};
		}

		/// <summary>The scripts that the game's prefabs hold, by path under Resources.</summary>
		static readonly Dictionary<string, Type[]> prefabs = new Dictionary<string, Type[]>
		{
			["Prefabs/Units/PlayerCharacter"] = new[] { typeof(PlayerCharacterScript) },
			["Prefabs/Units/Raider"] = new[] { typeof(UnitScript), typeof(AttackerScript) },
			["Prefabs/MapObjects/Buildings/Turret"] = new[] { typeof(TurretAttackerScript) },
			["Prefabs/UI/HoverWidgets/HoverWidgetTextPrefab"] = new[] { typeof(DisplayBuilderWidgetText) },
			["Prefabs/UI/HoverWidgets/HoverWidgetTextWithIconPrefab"] = new[] { typeof(DisplayBuilderWidgetText) },
			["Prefabs/UI/HoverWidgets/HoverWidgetTitlePrefab"] = new[] { typeof(DisplayBuilderWidgetText) },
			["Prefabs/UI/HoverWidgets/HoverWidgetTitleCenteredPrefab"] = new[] { typeof(DisplayBuilderWidgetText) },
			["Prefabs/UI/HoverWidgets/HoverWidgetTitleWithIconPrefab"] = new[] { typeof(DisplayBuilderWidgetText) },
			["Prefabs/UI/HoverWidgets/HoverWidgetSubtitlePrefab"] = new[] { typeof(DisplayBuilderWidgetText) },
			["Prefabs/UI/HoverWidgets/HoverWidgetIconAndDescPrefab"] = new[] { typeof(DisplayBuilderWidgetText) },
			["Prefabs/UI/HoverWidgets/HoverWidgetUpdatingTextPrefab"] = new[] { typeof(DisplayBuilderWidgetText) },
			["Prefabs/UI/HoverWidgets/HoverWidgetSeparatorPrefab"] = new[] { typeof(DisplayBuilderWidgetSeparator) },
			["Prefabs/UI/HoverWidgets/HoverWidgetButtonPrefab"] = new[] { typeof(DisplayBuilderWidgetButton) },
			["Prefabs/UI/HoverWidgets/HoverWidgetFullSizeImagePrefab"] = new[] { typeof(DisplayBuilderWidgetMedia) },
			["Prefabs/UI/HoverWidgets/HoverWidgetFullSizeVideoPrefab"] = new[] { typeof(DisplayBuilderWidgetMedia) },
			["Prefabs/UI/HoverWidgets/HoverWidgetItemListPrefab"] = new[] { typeof(DisplayBuilderWidgetItemList) },
			["Prefabs/UI/HoverWidgets/HoverWidgeLargetItemListPrefab"] = new[] { typeof(DisplayBuilderWidgetItemList) },
			["Prefabs/UI/HoverWidgets/HoverWidgetIconTextSlabListPrefab"] = new[] { typeof(DisplayBuilderWidgetItemList) },
			["Prefabs/UI/HoverWidgets/HoverWidgetIconOnlySlabListPrefab"] = new[] { typeof(DisplayBuilderWidgetItemList) },
			["Prefabs/UI/HoverWidgets/DisplayBuilderIconTextSlabPrefab"] = new[] { typeof(DisplayBuilderWidgetIconTextSlab) },
			["Prefabs/UI/HoverWidgets/DisplayBuilderWidgetProductionArea"] = new[] { typeof(DisplayBuilderWidgetProductionArea) },
			["Prefabs/UI/HoverWidgets/DisplayBuilderProductionLinesPrefab"] = new[] { typeof(DisplayBuilderWidgetProductionLines) },
		};

		/// <summary>The sizes of the prefabs' arrays that scripts index: a research node's connector pieces, one for each of ResearchGraphConnectionsNode's numbers.</summary>
		static readonly Dictionary<(Type, string), int> arraySizes = new Dictionary<(Type, string), int>
		{
			[(typeof(ResearchNodeScript), "connectorSprites")] = 7,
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
			return Exit(0);
		}

		/// <summary>Ends the process as the engine's player does, with the game's own threads still running.</summary>
		static int Exit(int code)
		{
			Environment.Exit(code);
			return code;
		}

		public static void BuildScene(string sceneName, LoadSceneMode mode)
		{
			if (!scenes.TryGetValue(sceneName, out var roots))
			{
				Debug.LogError("The player has no scene named " + sceneName);
				return;
			}
			Debug.Log("Player: building scene " + sceneName);
			foreach (var prefab in prefabs)
			{
				Resources.PrefabScripts[prefab.Key] = prefab.Value;
			}
			foreach (var size in arraySizes)
			{
				SerializedReferences.ArraySizes[size.Key] = size.Value;
			}
			foreach (var spec in roots)
			{
				var types = spec.Types;
				var root = SerializedReferences.Build(spec.Name, types.Any(t => SerializedReferences.IsUi(t) || t == typeof(RectTransform)), false, spec.Setup, types.Where(t => t != typeof(RectTransform)).ToArray());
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
			return Exit(1);
		}
	}
}
