/*
 * Shows one building in the strategic-mode panel: its small icon, a click handler that reports the
 * building to ManagementModeSystem, a level overlay with hover text, a warnings area and at most
 * one active info layer. Initialize wires everything and registers only the layers that report a
 * display. SetLayer then switches which layer is shown, and Refresh redraws the level badge and
 * the active layer.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    public class StrategicModeSlabScript : MonoBehaviour
    {
        /// <summary>
        /// False when no layer is current, for example while currentLayerId names a key that was
        /// never registered; Refresh then does nothing.
        /// </summary>
        public bool DoesHaveDisplay => CurrentLayer?.DoesHaveDisplay ?? false;

        [SerializeField] private Image buildingImage;
        [SerializeField] private HoverFromKey buildingHover;
        [SerializeField] private BuildingWarningAreaScript warningsArea;

        [SerializeField] private StrategicLayerUpgrade upgradeLayer;
        [SerializeField] private StrategicLayerProduction productionLayer;
        
        /// <summary>
        /// Starts on an id this class never registers, so no layer is current until SetLayer picks
        /// one. If Initialize is called with this same mode, SetLayer returns early and no layer is
        /// shown.
        /// </summary>
        private string currentLayerId = "layer-cancel";
        private MapObject obj;

        private Dictionary<string, StrategicLayerSlabBase> layers = new();

        private Image levelImage;
        /// <summary>
        /// -1 makes the first Refresh read and draw the level. Once a level of 0 has been drawn,
        /// Refresh stops re-reading the level.
        /// </summary>
        private int displayedLevel = -1;
        private bool initialized;

        public MapObject MapObject => obj;
        
        /// <summary>
        /// Looked up on each access, so it follows currentLayerId; null when the id has no
        /// registered layer.
        /// </summary>
        private StrategicLayerSlabBase CurrentLayer => layers.GetOrDefault(currentLayerId);

        public void Initialize(MapObject obj, string mode)
        {
            // Unity's null check is also true for a destroyed object, so a destroyed slab ignores
            // the call.
            if (gameObject == null)
            {
                return;
            }

            // A repeat call keeps the first map object, icon and click handler, and only switches
            // layer and refreshes.
            if (initialized)
            {
                Utils.LogException("Re-initializing strategic mode slab " + obj.DebugName);
                this.SetLayer(mode);
                this.Refresh();
                return;
            }
            
            this.obj = obj;

            warningsArea.Initialize(obj);
            
            var handler = WidgetClickHandler.CreateHandler(buildingImage.gameObject, UnityActions.CreateLeftClick(() =>
            {
                ManagementModeSystem.Instance.BuildingClicked(obj);
            }));
            
            var sprite = obj.Type.GetSmallIcon();
            this.buildingImage.sprite = sprite;
            
            productionLayer.Initialize(this);
            // Both layers are hidden here so that the SetLayer call at the end shows only the
            // chosen one.
            productionLayer.SetActive(false);
            // A layer without a display never enters the dictionary, so SetLayer on its id leaves
            // no current layer.
            if (productionLayer.DoesHaveDisplay)
            {
                layers["layer-prod"] = productionLayer;
            }
            
            upgradeLayer.Initialize(this);
            upgradeLayer.SetActive(false);
            if (upgradeLayer.DoesHaveDisplay)
            {
                layers["layer-upgrade"] = upgradeLayer;
            }
            
            this.SetLayer(mode);
        }

        public void Refresh()
        {
            if (!DoesHaveDisplay)
            {
                return;
            }
            
            if (gameObject != null)
            {
                if (displayedLevel != 0)
                {
                    obj.GetBuildingLevel(out int currentLevel, out _);
                    if (displayedLevel != currentLevel)
                    {
                        displayedLevel = currentLevel;
                        var levelSprite = GameUtils.GetLevelSprite(currentLevel);

                        // The previous overlay is destroyed before the new one is made, so at most
                        // one level image sits on the icon; a level with no sprite just removes
                        // it.
                        if (levelImage != null)
                        {
                            Destroy(levelImage.gameObject);
                            levelImage = null;
                        }

                        if (levelSprite != null)
                        {
                            levelImage = Utils.CreateOntopImage(buildingImage.transform, levelSprite, "OnTopImage");
                        }

                        buildingHover.textBody = $"{obj.Name} {TextUtils.GetText("widgets.upgrades.level", currentLevel)}";
                    }
                }                
            }

            CurrentLayer?.Refresh();
        }

        /// <summary>
        /// Hides the old layer before changing the id and shows the new one after, then refreshes.
        /// Passing the current id does nothing, so the layer is neither re-shown nor refreshed.
        /// </summary>
        public void SetLayer(string layerId)
        {
            if (currentLayerId == layerId)
            {
                return;
            }
            
            CurrentLayer?.SetActive(false);

            currentLayerId = layerId;
            
            CurrentLayer?.SetActive(true);
            this.Refresh();
        }

        public void UpdateAffordability()
        {
            // Only the upgrade layer is told about affordability, and only while it is the current
            // layer.
            if (CurrentLayer == upgradeLayer && upgradeLayer != null)
            {
                upgradeLayer.UpdateAffordability();
            }
        }
    }
}
