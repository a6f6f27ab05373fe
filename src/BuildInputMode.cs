/*
 * Ties a BuildManager, a BuildAvailabilityDisplayer and a placeholder preview to the mouse and
 * rotate keys. ActivateMode reads the map mouse position, then builds the preview and the tile
 * marks from it. Mouse moves and rotations move the preview, and each Simulate refreshes the marks
 * from lastMousePosition. A left click asks BuildManager to build and then marks the display
 * dirty. DeactivateMode removes both the preview and the marks.
 */
using System;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
	/// <summary>
	/// Places one copy of a construction per left click, with a preview under the cursor that the
	/// rotate keys turn and the availability of the tiles around it.
	/// </summary>
	public class BuildInputMode : InputModeSystem
	{
		protected MapInstance map;
		protected MapScript mapDisplayScript;
		protected ConstructionType constructionType;
		protected BuildManager buildManager;

		/// <summary>
		/// Kept between 0 and 3 by Rotate; the preview and BuildObject both read it.
		/// </summary>
		protected int rotation = 0;

		protected BuildAvailabilityDisplayer availabilityDisplay;
		protected MapObjectPlaceholder previewObj;
		protected IPrefabDisplayInstance previewDisplayInstance;

		public BuildInputMode(InputManager inputManager, BuildManager buildManager, ConstructionType construction, MapInstance map, MapScript mapDisplayScript) :
			base(inputManager)
		{
			this.buildManager = buildManager;
			constructionType = construction;
			this.map = map;
			this.mapDisplayScript = mapDisplayScript;
			availabilityDisplay = new BuildAvailabilityDisplayer(buildManager, construction, map);
		}

		/// <summary>
		/// The form that BuildManager uses for a build mode named in config; the component adds
		/// nothing here.
		/// </summary>
		public BuildInputMode(InputManager inputManager, BuildManager buildManager, ConstructionType construction, MapInstance map, MapScript mapDisplayScript, ConstructionComponentBuildMode component) :
			this(inputManager, buildManager, construction, map, mapDisplayScript)
		{
		}

		public override void ActivateMode(Action onModeDeactivated)
		{
			base.ActivateMode(onModeDeactivated);
			// Read here so the preview and the marks have a position before the first mouse move;
			// ShowPreview does nothing while it is null.
			lastMousePosition = inputManager.GetMapMousePosition();
			ShowPreview();
			UpdateAvailability(lastMousePosition);
		}

		public override void DeactivateMode()
		{
			base.DeactivateMode();
			RemovePreview();
			availabilityDisplay.RemoveDisplay();
		}

		public override void Simulate(float deltaTime, float unscaledTime)
		{
			base.Simulate(deltaTime, unscaledTime);
			if (active)
			{
				// Cheap to call every time, since CreateOrUpdateDisplay returns early unless the
				// tile changed or SetDirty was called.
				UpdateAvailability(lastMousePosition);
			}
		}

		protected override void Register()
		{
			inputManager.RegisterMouseClick(InputManager.LeftMouseButton, BuildObject);
			inputManager.RegisterKeyPressed(KeyId.RotateLeft, RotateLeft);
			inputManager.RegisterKeyPressed(KeyId.RotateRight, RotateRight);
			base.Register();
		}

		protected override void Unregister()
		{
			inputManager.UnregisterMouseClick(InputManager.LeftMouseButton, BuildObject);
			inputManager.UnregisterKeyPressed(KeyId.RotateLeft, RotateLeft);
			inputManager.UnregisterKeyPressed(KeyId.RotateRight, RotateRight);
			base.Unregister();
		}

		protected override void MouseMovedNoDrag(WorldPosition newMousePosition)
		{
			base.MouseMovedNoDrag(newMousePosition);
			// previewObj is null before ShowPreview and after RemovePreview, so the move is then
			// skipped.
			previewObj?.SetPosition(newMousePosition, rotation);
		}

		protected virtual void BuildObject(IEnumerable<IClickableMapScript> clickableObjects, WorldPosition position)
		{
			// BuildObject returns null when the place or the costs refuse, so the achievement
			// check runs only for a real build.
			if (buildManager.BuildObject(constructionType, map, position, rotation) != null)
			{
				constructionType.ConstructedObject.DoCheckAchievement();
			}
			// Set even after a refused click; after a build, the new object changes which tiles
			// are blocked.
			availabilityDisplay.SetDirty();
		}

		protected virtual void RotateLeft()
		{
			Rotate(-1);
		}

		protected virtual void RotateRight()
		{
			Rotate(1);
		}

		protected virtual void Rotate(int direction)
		{
			// Adding 4 keeps the sum positive, e.g. 0 turned left gives (0 - 1 + 4) % 4 = 3, and 3
			// turned right gives (3 + 1 + 4) % 4 = 0.
			rotation = (rotation + direction + 4) % 4;
			if (lastMousePosition != null)
			{
				previewObj?.SetPosition(lastMousePosition, rotation);
			}
		}

		protected virtual void ShowPreview()
		{
			RemovePreview();
			if (lastMousePosition == null)
			{
				return;
			}
			var obj = previewObj = new MapObjectPlaceholder(constructionType.ConstructedObject, lastMousePosition, rotation, constructionType.ConstructedObject.PlaceSnap);
			// The lambdas capture the local obj, so they keep reading this placeholder's position
			// and angles even after previewObj is replaced.
			previewDisplayInstance = new MovablePrefabDisplayContainer(obj.PrefabName, () => obj.GetPrefabPosition(map.FloorHeightManager), () => obj.EulerAngles, "BuildPreview", obj);
			mapDisplayScript.PrefabDisplayManager.AddDisplay(previewDisplayInstance);
		}

		protected virtual void RemovePreview()
		{
			if (previewDisplayInstance != null)
			{
				mapDisplayScript.PrefabDisplayManager.RemoveDisplay(previewDisplayInstance);
			}
			// Clearing both stops Rotate and MouseMovedNoDrag from moving a preview that is no
			// longer displayed.
			previewDisplayInstance = null;
			previewObj = null;
		}

		protected void UpdateAvailability(WorldPosition worldPos)
		{
			// Over blocking UI the overlay is hidden rather than drawn for the tile below it.
			if (worldPos == null || InputManager.IsPointerOverBlockingUi())
			{
				// A null position means the cursor is not over the map.
				availabilityDisplay.RemoveDisplay();
			}
			else
			{
				availabilityDisplay.CreateOrUpdateDisplay(worldPos.ToGridPosition());
			}
		}
	}
}
