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
using UnityEngine.UI;

namespace Player
{
	public static partial class Program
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
				new Root(typeof(TitleScreenMenuScript))
				{
					Setup = go =>
					{
						var title = go.GetComponent<TitleScreenMenuScript>();
						Hide(title, "newBuildMessageWindow", "eaRewardWindow", "roadmapWindow", "langModsWindow", "credits");
						// The title menu can never be dismissed, and never wires its frame's close button.
						Hide((Component)Field(title, "windowBase").GetValue(title), "closeButton");
					},
				},
			},
			["StoryScene"] = new[] { new Root(typeof(Camera), typeof(AudioListener)), new Root(typeof(EventSystem)), new Root(typeof(StoryScreenScript)) },
			["GameScene"] = new[]
			{
				new Root(typeof(Camera), typeof(AudioListener), typeof(CameraScript)) { Setup = go => { go.transform.position = new Vector3(0f, 30f, -20f); go.transform.rotation = Quaternion.Euler(55f, 0f, 0f); } },
				new Root(typeof(EventSystem)), new Root(typeof(Camera), typeof(MinimapCameraScript)),
				WindowsParentWithContainer(), Ref("hoverParent", "hover-parent", typeof(RectTransform)), Ref("mgmgGrid", "mgmg-grid"),
				Ref("musicPlayer", "music-player", typeof(AudioSource)), Ref("ambSrcEnv", "amb-src-env", typeof(AudioSource)),
				new Root(typeof(RectTransform), typeof(LoadingScreenScript)) { Name = "loadingPanel" },
				new Root(typeof(SystemsManager), typeof(GameStarterScript))
				{
					Setup = go =>
					{
						// The end buttons sit inside their panels, which the game shows when it ends.
						var systems = go.GetComponent<SystemsManager>();
						systems.gameoverButton.transform.SetParent(systems.gameoverPanel.transform, false);
						systems.winButton.transform.SetParent(systems.winPanel.transform, false);
						Hide(systems, "gameoverPanel", "winPanel", "winTextPanel", "scorePanel", "savingMessagePanel");
					},
				},
			},
		};

		/// <summary>An object that the game finds by key (GameObjRefSetter).</summary>
		static Root Ref(string name, string key, params Type[] types)
		{
			return new Root(types.Append(typeof(GameObjRefSetter)).ToArray())
			{
				Name = name,
				Setup = go =>
				{
					var setter = go.GetComponent<GameObjRefSetter>();
					Field(setter, "key").SetValue(setter, key);
				},
			};
		}

		/// <summary>The game scene's windows parent, holding the two-windows container as its first child, where PanelManagerScript looks it up and closes it; no title script reads a container.</summary>
		static Root WindowsParentWithContainer()
		{
			var root = Ref("windowsParent", "windows-parent", typeof(RectTransform));
			var setKey = root.Setup;
			root.Setup = go =>
			{
				setKey(go);
				SerializedReferences.Build(nameof(TwoWindowsContainerScript), true, false, typeof(TwoWindowsContainerScript)).transform.SetParent(go.transform, false);
			};
			return root;
		}

		/// <summary>Hides the objects that the script's fields name, as the designer left them for the script to show.</summary>
		static void Hide(Component script, params string[] fields)
		{
			foreach (var field in fields)
			{
				var value = Field(script, field).GetValue(script);
				(value as GameObject ?? ((Component)value).gameObject).SetActive(false);
			}
		}

		static System.Reflection.FieldInfo Field(object owner, string name)
		{
			return owner.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
		}

		/// <summary>The designer's values of the game's scripts, wherever a scene or prefab holds them (their references are filled first, and the arrays sized here filled after): the count of an array that the script indexes, a child or component that it looks up, the script that it casts a prefab to.</summary>
		static readonly Dictionary<Type, Action<Component>> designerValues = new Dictionary<Type, Action<Component>>
		{
			[typeof(WarningsPanelScript)] = panel =>
			{
				var list = Field(panel, "warningsList").GetValue(panel);
				Field(list, "slabPrefab").SetValue(list, SerializedReferences.Build("slabPrefab", true, true, typeof(WarningSlabScript)).GetComponent<WarningSlabScript>());
			},
			[typeof(ResearchNodeScript)] = node => Field(node, "connectorSprites").SetValue(node, new Sprite[ResearchGraphConnectionsNode.AnythingToRight + 1]),
			[typeof(CharacterPanelScript)] = panel =>
			{
				// A melee and a ranged slot in each weapon set.
				Field(panel, "weaponSlabs").SetValue(panel, new IconTextSlabScript[2]);
				Field(panel, "secondaryWeaponSlabs").SetValue(panel, new IconTextSlabScript[2]);
			},
			[typeof(ScorePanelScript)] = panel => Field(panel, "scoreElements").SetValue(panel, new TextMeshProUGUI[8]),
			[typeof(CouncilFactionSlabScript)] = slab => SerializedReferences.AddChild((Transform)Field(slab, "influenceRectParent").GetValue(slab), "influenceSection", typeof(Image), typeof(HoverFromKey)),
			[typeof(CreditsWindowScript)] = credits => Field(credits, "pages").SetValue(credits, new GameObject[2]),
			[typeof(KeyBindWindowScript)] = window => SerializedReferences.AddChild(((GameObject)Field(window, "subtitlePrefab").GetValue(window)).transform, "subtitleText", typeof(TextMeshProUGUI)),
			[typeof(GameMenuWindowScript)] = window =>
			{
				var quitText = (TextMeshProUGUI)Field(window, "quitText").GetValue(window);
				var fromKey = quitText.gameObject.AddComponent<TextFromKey>();
				Field(fromKey, "textComponent").SetValue(fromKey, quitText);
			},
			[typeof(ItemListWindowScript)] = window => ((Component)Field(window, "itemsElementPrefab").GetValue(window)).gameObject.AddComponent<GridLayoutGroup>(),
		};

		/// <summary>The scripts that the game's prefabs hold, by path under Resources.</summary>
		static readonly Dictionary<string, Type[]> prefabs = new Dictionary<string, Type[]>
		{
			["Prefabs/Units/PlayerCharacter"] = new[] { typeof(PlayerCharacterScript) },
			["Prefabs/Units/Raider"] = new[] { typeof(UnitScript), typeof(AttackerScript), typeof(BoxCollider) },
			["Prefabs/MapObjects/Buildings/Turret"] = new[] { typeof(TurretAttackerScript), typeof(BoxCollider) },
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
			["Prefabs/PlayerAttacks/ProjectilePrefab"] = new[] { typeof(PlayerAttackScriptProjectile), typeof(Rigidbody), typeof(BoxCollider) },
			["Prefabs/PlayerAttacks/ShockwavePrefab"] = new[] { typeof(PlayerAttackScriptStatic), typeof(Rigidbody), typeof(BoxCollider) },
		};

		/// <summary>The designer's values of the assets that need more than their scripts, by path under Resources: the mech's attacks hit through a trigger that moves with their own Rigidbody; the fog of war's vision mask, which the renderer would draw, reads as seen everywhere.</summary>
		static readonly Dictionary<string, Action<UnityEngine.Object>> assetSetups = new Dictionary<string, Action<UnityEngine.Object>>
		{
			["Prefabs/PlayerAttacks/ProjectilePrefab"] = asset => Attack((GameObject)asset, Vector3.one, ("rigidBody", ((GameObject)asset).GetComponent<Rigidbody>()), ("followParent", false)),
			["Prefabs/PlayerAttacks/ShockwavePrefab"] = asset => Attack((GameObject)asset, new Vector3(3f, 1f, 3f), ("isMelee", true)),
			["Textures/FogOfWarMask"] = asset =>
			{
				var active = RenderTexture.active;
				RenderTexture.active = (RenderTexture)asset;
				GL.Clear(false, true, Color.white);
				RenderTexture.active = active;
			},
		};

		/// <summary>An attack prefab: its collider a trigger of the given size, and its script's fields set.</summary>
		static void Attack(GameObject prefab, Vector3 size, params (string Field, object Value)[] fields)
		{
			var box = prefab.GetComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = size;
			var script = prefab.GetComponent<PlayerAttackScriptBase>();
			foreach (var (field, value) in fields)
			{
				Field(script, field).SetValue(script, value);
			}
		}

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
						Press(1, args[++i].Split('+').Select(k => Enum.Parse<KeyCode>(k, true)).ToArray());
						break;
					case "--point":
						float x = float.Parse(args[++i], CultureInfo.InvariantCulture), z = float.Parse(args[++i], CultureInfo.InvariantCulture);
						pointed = new Vector3(x, 0f, z);
						if (!Point())
						{
							return Fail("no main camera to point through");
						}
						Frames(1);
						break;
					case "--mouse":
						int button = int.Parse(args[++i], CultureInfo.InvariantCulture);
						Point();
						Input.SetMouseButton(button, true);
						Frames(1);
						Point();
						Input.SetMouseButton(button, false);
						Frames(1);
						break;
					case "--drag":
						if (!Point())
						{
							return Fail("--drag needs a --point to start from");
						}
						Drag(pointed.Value, new Vector3(float.Parse(args[++i], CultureInfo.InvariantCulture), 0f, float.Parse(args[++i], CultureInfo.InvariantCulture)));
						break;
					case "--hold":
						var held = Enum.Parse<KeyCode>(args[++i], true);
						Press((int)(float.Parse(args[++i], CultureInfo.InvariantCulture) / FrameSeconds), held);
						break;
					case "--screen":
						PrintScreen();
						break;
					case "--quit":
						Quit();
						break;
				}
			}
			if (!EngineLoop.QuitRequested)
			{
				Quit();
			}
			Debug.Log("Player stopped after frame " + Time.frameCount);
			return Exit(0);
		}

		/// <summary>Holds the keys down together for that many frames, then runs a frame with them released.</summary>
		static void Press(int frames, params KeyCode[] keys)
		{
			Array.ForEach(keys, k => Input.SetKey(k, true));
			Frames(frames);
			Array.ForEach(keys, k => Input.SetKey(k, false));
			Frames(1);
		}

		/// <summary>Asks the game to quit; where it puts quitting off (to save first) and quits by itself after, frames run until it does.</summary>
		static void Quit()
		{
			Application.Quit();
			WaitFor(() => EngineLoop.QuitRequested);
		}

		/// <summary>Ends the process as the engine's player does, with the game's own threads still running.</summary>
		static int Exit(int code)
		{
			Environment.Exit(code);
			return code;
		}

		public static void BuildScene(string sceneName, LoadSceneMode mode)
		{
			if (!scenes.TryGetValue(sceneName, out var roots) && !testScenes.TryGetValue(sceneName, out roots))
			{
				Debug.LogError("The player has no scene named " + sceneName);
				return;
			}
			Debug.Log("Player: building scene " + sceneName);
			foreach (var prefab in prefabs)
			{
				Resources.PrefabScripts[prefab.Key] = prefab.Value;
			}
			foreach (var designer in designerValues)
			{
				SerializedReferences.DesignerValues[designer.Key] = designer.Value;
			}
			foreach (var setup in assetSetups)
			{
				Resources.AssetSetups[setup.Key] = setup.Value;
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

		/// <summary>The first active object of the scene with that name (a name ending in * stands for any name that begins with the rest), else the clickable object nearest to an active text that shows it, as a player reads a button's or a toggle's label, else the icon button whose hover text it is.</summary>
		static GameObject Find(string name)
		{
			bool prefix = name.EndsWith("*");
			var found = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
				.FirstOrDefault(go => (prefix ? go.name.StartsWith(name.TrimEnd('*'), StringComparison.Ordinal) : go.name == name) && go.activeInHierarchy && SerializedReferences.InScene(go));
			var label = found == null ? UnityEngine.Object.FindObjectsOfType<TMP_Text>().FirstOrDefault(t => t.text == name && t.gameObject.activeInHierarchy && SerializedReferences.InScene(t.gameObject)) : null;
			for (var parent = label?.transform; parent != null && found == null; parent = parent.parent)
			{
				found = (parent.GetComponentsInChildren<Component>().FirstOrDefault(c => c is IPointerClickHandler) as Component)?.gameObject;
			}
			return found ?? UnityEngine.Object.FindObjectsOfType<HudButtonScript>().FirstOrDefault(b => b.Data?.hoverText == name && b.gameObject.activeInHierarchy && SerializedReferences.InScene(b.gameObject))?.gameObject;
		}

		/// <summary>A left click on the object's area: the click handlers on the object hear it, else those of the first child that has any, as the event system routes a click to the handler under the pointer.</summary>
		static void Click(GameObject target)
		{
			Debug.Log("Player: click " + target.name);
			var click = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
			var receiver = target.GetComponentsInChildren<IPointerClickHandler>().FirstOrDefault() as Component;
			foreach (var handler in receiver != null ? receiver.GetComponents<IPointerClickHandler>() : new IPointerClickHandler[0])
			{
				handler.OnPointerClick(click);
			}
			Frames(1);
		}

		/// <summary>A drag with the left button: pressed over the start map position, the mouse moved to the target a map unit a frame, released there.</summary>
		public static void Drag(Vector3 start, Vector3 target)
		{
			pointed = start;
			Point();
			Input.SetMouseButton(0, true);
			Frames(1);
			int steps = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(start, target)));
			for (int step = 1; step <= steps; step++)
			{
				pointed = Vector3.Lerp(start, target, (float)step / steps);
				Point();
				Frames(1);
			}
			Input.SetMouseButton(0, false);
			Frames(1);
		}

		/// <summary>The map position that --point put the mouse over.</summary>
		static Vector3? pointed;

		/// <summary>Puts the mouse over the pointed map position as the main camera sees it now; false with no camera.</summary>
		static bool Point()
		{
			if (pointed == null || Camera.main == null)
			{
				return false;
			}
			Input.mousePosition = Camera.main.WorldToScreenPoint(pointed.Value);
			return true;
		}

		/// <summary>Prints the texts of the active user interface, in the order their objects were made, since the stand-in draws nothing.</summary>
		static void PrintScreen()
		{
			var lines = UnityEngine.Object.FindObjectsOfType<TMP_Text>().Where(t => t.isActiveAndEnabled).Select(t => (t.name, t.text))
				.Concat(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>().Where(t => t.isActiveAndEnabled).Select(t => (t.name, t.text)))
				.Where(t => !string.IsNullOrWhiteSpace(t.text));
			Debug.Log("Player: screen at frame " + Time.frameCount + "\n" + string.Join("\n", lines.Select(t => "  " + t.name + ": " + t.text.Replace("\n", " / "))));
		}

		static int Fail(string why)
		{
			Debug.LogError("Player: " + why);
			return Exit(1);
		}
	}
}
