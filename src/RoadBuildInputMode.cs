/*
 * Drag-build mode for roads. It hands the dragged grid cells to a RoadBuilder and shows a fixed
 * rail preview prefab for every placeholder. BuildObjects returns the count the builder reports
 * and marks the availability display dirty after each build.
 */
namespace RalsaNo
{
    using Infrastructure;
    using RalsaNo.State;

    public class RoadBuildInputMode : MultiTileBuildInputBase
    {
        protected override string ContextHintsText => TextUtils.GetText("contexthints.roadbuild");

        private RoadBuilder roadBuilder;
        
        public RoadBuildInputMode(InputManager inputManager, BuildManager buildManager, ConstructionType construction, MapInstance map, MapScript mapDisplayScript, ConstructionComponentBuildMode component) : base(inputManager, buildManager, construction, map, mapDisplayScript, component)
        {
            roadBuilder = new RoadBuilder(map, buildManager);
            // Placeholders take their rotation from the drag direction rather than from a manual
            // rotation.
            rotationAccordingToDragDirection = true;
            HideStrategicMode = true;
        }

        protected override string GetDisplayPrefab(MapObjectPlaceholder placeholder)
        {
            return "Markers/RailPreviewPrefab";
        }

        protected override int BuildObjects(WorldPosition endPos)
        {
            // No cells or a single cell builds nothing; BuildRails also needs at least two cells.
            if (buildGrids == null || buildGrids.Count == 1)
            {
                return 0;
            }
            var railsBuilt = roadBuilder.BuildRails(buildGrids, constructionType);
            availabilityDisplay.SetDirty();
            return railsBuilt;
        }
    }
}
