/*
 * Keeps Unity GameObjects in step with the map's entities. It subscribes to add and remove events
 * from the objects, units, transport and citizen managers and builds a display instance for each
 * entity from its active display definition. Each display goes to one of three sub-managers: plain
 * prefabs, road connections or wall connections. Two dictionaries link each entity to its primary
 * display and back, and the display paths also register entity scripts, random-texture materials,
 * minimap icons and colliders. Hide tags can suppress an entity, and a tag change on one tile
 * hides or redisplays the matching objects there.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class MapEntityDisplayManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Initialize and null until then, which OnDestroy checks before unsubscribing.
        /// </summary>
        protected MapInstance map;
        protected MapScript mapDisplay;
        protected MapEntityScriptManager scriptsManager;
        /// <summary>
        /// Holds primary displays only, so each entity has at most one entry; displays added
        /// through AddSecondaryPrefabDisplay are not entered. This map and displayToEntity are
        /// written together in LinkEntityToDisplay and cleared together in HideEntity.
        /// </summary>
        protected Dictionary<IDisplayedEntity, IDisplayInstance> entityToDisplay = new Dictionary<IDisplayedEntity, IDisplayInstance>();
        protected Dictionary<IDisplayInstance, IDisplayedEntity> displayToEntity = new Dictionary<IDisplayInstance, IDisplayedEntity>();
        /// <summary>
        /// Material cache keyed first by prefab name, then by texture name, so entities sharing a
        /// pair share one Material instance.
        /// </summary>
        protected Dictionary<string, Dictionary<string, Material>> materials = new Dictionary<string, Dictionary<string, Material>>();

        /// <summary>
        /// Grouping parents created in Initialize; DisplayEntity picks one per entity, and entities
        /// matching none go under the PrefabDisplayManager's own transform.
        /// </summary>
        protected Transform cityTilesParent;
        protected Transform envParent;
        protected Transform unitsParent;
        protected Transform cartsParent;
        protected Transform citizensParent;


        public PrefabDisplayManager PrefabDisplayManager { get; protected set; }
        public ConnectedPrefabDisplayManager RoadsDisplayManager { get; protected set; }
        public WallConnectedPrefabDisplayManager WallDisplayManager { get; protected set; }

        public Transform CitizensParent { get { return citizensParent; } }

        /// <summary>
        /// Removes exactly the handlers added in Initialize; the null check covers a component
        /// destroyed before Initialize ran.
        /// </summary>
        private void OnDestroy()
        {
            if (map != null)
            {
                map.ObjectsManager.onEntityAdded -= EntityAdded;
                map.ObjectsManager.onEntityRemoved -= EntityRemoved;
                map.UnitsManager.onEntityAdded -= EntityAdded;
                map.UnitsManager.onEntityRemoved -= EntityRemoved;
                map.TransportSystem.onCartAdded -= EntityAdded;
                map.TransportSystem.onCartRemoved -= EntityRemoved;
                map.CitizenDisplayManager.onCitizenAdded -= EntityAdded;
                map.CitizenDisplayManager.onCitizenRemoved -= EntityRemoved;
                map.HideDisplayByTagsManager.onHideTagsChanged -= HideTagsChanged;
            }
        }

        /// <summary>
        /// Factory that puts a new GameObject with this component under parent and runs Initialize
        /// on it.
        /// </summary>
        public static MapEntityDisplayManager Create(Transform parent, MapInstance map, MapScript mapDisplay)
        {
            var obj = new GameObject("MapEntityDisplayManager");
            var comp = obj.AddComponent<MapEntityDisplayManager>();
            comp.transform.SetParent(parent);
            comp.Initialize(map, mapDisplay);
            return comp;
        }

        /// <summary>
        /// Parent transforms and sub-managers are created before CreateObjects because
        /// DisplayEntity uses them for entities already on the map; later changes arrive through
        /// the subscribed events.
        /// </summary>
        public virtual void Initialize(MapInstance map, MapScript mapDisplay)
        {
            cityTilesParent = CreateParentTransform("CityTiles");
            envParent = CreateParentTransform("EnvironmentObjects");
            unitsParent = CreateParentTransform("Units");
            cartsParent = CreateParentTransform("Carts");
            citizensParent = CreateParentTransform("Citizens");

            this.map = map;
            this.mapDisplay = mapDisplay;
            scriptsManager = mapDisplay.EntityScriptManager;
            map.ObjectsManager.onEntityAdded += EntityAdded;
            map.ObjectsManager.onEntityRemoved += EntityRemoved;
            map.UnitsManager.onEntityAdded += EntityAdded;
            map.UnitsManager.onEntityRemoved += EntityRemoved;
            map.TransportSystem.onCartAdded += EntityAdded;
            map.TransportSystem.onCartRemoved += EntityRemoved;
            map.CitizenDisplayManager.onCitizenAdded += EntityAdded;
            map.CitizenDisplayManager.onCitizenRemoved += EntityRemoved;
            this.PrefabDisplayManager = RalsaNo.PrefabDisplayManager.Create(this.transform);
            map.HideDisplayByTagsManager.onHideTagsChanged += HideTagsChanged;
            RoadsDisplayManager = ConnectedPrefabDisplayManager.Create(transform, "RoadsDisplayManager", this, map.TransportGraphManager.RailConnectionsManager);
            WallDisplayManager = WallConnectedPrefabDisplayManager.Create(transform, "WallDisplayManager", this, map.WallsConnectionManager);

            // Displays the objects, units and carts already present when the manager starts.
            CreateObjects();
        }

        /// <summary>
        /// Only the road and wall managers are ticked here; plain prefabs are moved by their
        /// position-change callbacks instead.
        /// </summary>
        public void Simulate(float deltaTime, float unscaledTime)
        {
            RoadsDisplayManager.Simulate(deltaTime, unscaledTime);
            WallDisplayManager.Simulate(deltaTime, unscaledTime);
        }

        /// <summary>
        /// Attaches an extra prefab to the entity that owns origDisplay, which must already be a
        /// linked primary display or the dictionary lookup throws KeyNotFoundException. The new
        /// display is not linked, so HideEntity does not remove it; RemovePrefabDisplay does.
        /// </summary>
        public GameObject AddSecondaryPrefabDisplay(IDisplayInstance origDisplay, IDisplayInstance prefabDisplay, Transform parent = null)
        {
            var entity = displayToEntity[origDisplay];
            var obj = PrefabDisplayManager.AddDisplay(prefabDisplay, parent);
            AddEntityGameObj(entity, prefabDisplay, obj);
            return obj;
        }

        /// <summary>
        /// Links the entity before building the GameObject, then runs AddEntityGameObj for script,
        /// material, minimap and collider setup on the new object.
        /// </summary>
        public GameObject AddPrimarePrefabDisplay(IDisplayedEntity entity, IDisplayInstance displayInstance, Transform parent = null)
        {
            LinkEntityToDisplay(entity, displayInstance);
            var obj = PrefabDisplayManager.AddDisplay(displayInstance, parent);
            AddEntityGameObj(entity, displayInstance, obj);
            return obj;
        }

        /// <summary>
        /// Destroys the secondary prefab and unregisters the owning entity's script from the script
        /// manager.
        /// </summary>
        public void RemovePrefabDisplay(IDisplayInstance origDisplay, IDisplayInstance prefabDisplay)
        {
            var entity = displayToEntity[origDisplay];
            PrefabDisplayManager.RemoveDisplay(prefabDisplay);
            RemoveEntityGameObj(entity);
        }

        /// <summary>
        /// Full rebuild of the entity's display; because it goes through EntityAdded, an entity
        /// currently hidden by tags stays hidden.
        /// </summary>
        public void ReDisplayEntity(IDisplayedEntity entity)
        {
            EntityRemoved(entity);
            EntityAdded(entity);
        }

        /// <summary>
        /// Empty child with identity local position, scale and rotation, so objects placed under it
        /// keep their local coordinates.
        /// </summary>
        protected Transform CreateParentTransform(string name)
        {
            var newGo = new GameObject(name);
            var trans = newGo.transform;
            trans.SetParent(this.transform);
            trans.localPosition = Vector3.zero;
            trans.localScale = Vector3.one;
            trans.localEulerAngles = Vector3.zero;
            return trans;
        }

        protected void CreateObjects()
        {
            foreach (var obj in map.ObjectsManager.Objects)
            {
                EntityAdded(obj);
            }
            foreach (var unit in map.UnitsManager.Objects)
            {
                EntityAdded(unit);
            }
            foreach (var cart in map.TransportSystem.Carts)
            {
                EntityAdded(cart);
            }
        }


        /// <summary>
        /// Entities hidden by tags at their centre tile are not shown; for map objects,
        /// HideTagsChanged displays them when the tag is cleared on that tile.
        /// </summary>
        protected void EntityAdded(IDisplayedEntity entity)
        {
            if (map.HideDisplayByTagsManager.IsShouldHideByTags(entity.Tags, entity.CenterPosition.ToGridPosition()))
            {
                return;
            }
            DisplayEntity(entity);
        }

        protected void EntityRemoved(IDisplayedEntity entity)
        {
            HideEntity(entity);
        }

        /// <summary>
        /// Chooses a display path by entity and definition type, checked in order: unit with unit
        /// definition, map object with connected definition, cart with cart definition, then any
        /// other definition as a plain prefab. A unit or cart whose definition is not of its
        /// special type falls through to the plain prefab path, and an entity with no active
        /// definition gets nothing.
        /// </summary>
        protected void DisplayEntity(IDisplayedEntity entity)
        {
            IEntityDisplayDefinition displayType;
            if ((displayType = entity.Display?.GetActiveDisplay(entity)) == null)
            {
                return;
            }
            // Displaying twice would leave two linked displays, so the old one is hidden first and
            // the case is logged.
            if (entityToDisplay.ContainsKey(entity))
            {
                Debug.LogException(new LoggedException("Trying to re-display entity: " + entity + ". will hide previous obj and then display"));
                HideEntity(entity);
            }
            if (entity is Unit unit)
            {
                if (displayType is IUnitDisplayDefinition unitDisplay)
                {
                    // Position is a function evaluated on request, so the floor height with extras
                    // at the unit's current centre tile follows the unit as it moves.
                    UnitDisplayContainer displayObj = new UnitDisplayContainer(unitDisplay.GetPrefabName(unit), () =>
                    {
                        var heightAtCenter = unitDisplay.IsOnFloor ? map.FloorHeightManager.GetHeightWithExtras(entity.CenterPosition.ToGridPosition()) : 0;
                        return unitDisplay.GetPrefabPosition(unit) + Vector3.up * heightAtCenter;
                    }, unitDisplay.IsOnFloor, unitDisplay.GetObjectName(unit), unit);
                    // The unit prefab must carry a UnitScript; it is initialized here and
                    // registered with the unit display manager for fog checks and selection
                    // markers.
                    UnitScript unitScript = AddPrimarePrefabDisplay(unit, displayObj, unitsParent).GetComponent<UnitScript>();
                    unitScript.Initialize(displayObj, unit, mapDisplay.unitDisplay);
                    mapDisplay.unitDisplay.UnitAdded(unit, unitScript);

                    return;
                }
            }

            if (entity is MapObject mapObject)
            {
                if (displayType is IConnectedObjectDisplayDefinition connectedDisplay)
                {
                    // Height is sampled once at the object's centre, using GetHeight without
                    // extras.
                    var heightAtCenter = connectedDisplay.IsOnFloor ? map.FloorHeightManager.GetHeight(entity.CenterPosition.ToGridPosition()) : 0;
                    var connectedDisplayObj = new ConnectedPrefabDisplayContainer(connectedDisplay, mapObject, heightAtCenter);
                    // Connected displays are only linked and never passed through
                    // AddEntityGameObj, so this class gives them no entity script, minimap icon or
                    // collider. The wall manager is used when the definition is a
                    // MapObjectWallDisplay, and the roads manager otherwise.
                    LinkEntityToDisplay(entity, connectedDisplayObj);

                    ((displayType is MapObjectWallDisplay) ? WallDisplayManager : RoadsDisplayManager).AddDisplay(connectedDisplayObj);
                    return;
                }
            }

            if (entity is NewTransportCart cart)
            {
                if (displayType is TransportCartPrefabDisplay transportDisplay)
                {
                    // Position and rotation are functions; each position request adds the floor
                    // height under the cart's current grid position, so the cart follows the
                    // terrain.
                    MovablePrefabDisplayContainer displayObj = new MovablePrefabDisplayContainer(transportDisplay.GetPrefabName(cart), () =>
                    {
                        var pos = transportDisplay.GetPrefabPosition(cart);
                        var height = map.FloorHeightManager.GetHeight(WorldPosition.FromVector3(pos).ToGridPosition());
                        return pos + Vector3.up * height;
                    }, () => transportDisplay.GetEulerAngles(cart), transportDisplay.GetObjectName(cart), cart);

                    GameObject obj = AddPrimarePrefabDisplay(entity, displayObj, cartsParent);
                    // Adds TransportCartScript when the prefab lacks it, so every cart object has
                    // one to initialize.
                    var comp = obj.GetComponent<TransportCartScript>();
                    if (comp == null)
                    {
                        comp = obj.AddComponent<TransportCartScript>();
                    }
                    comp.Initialize(displayObj, cart);

                    return;
                }
            }

            // normal prefab
            if (displayType is IEntityDisplayDefinition entityDisplay)
            {
                // Unlike units and carts, height and rotation are computed once here; only
                // entities implementing IPositionChangeAndProvider get a moving container that can
                // change position later.
                var heightAtCenter = entityDisplay.IsOnFloor ? map.FloorHeightManager.GetHeight(entity.CenterPosition.ToGridPosition()) : 0;
                Vector3 position = entityDisplay.GetPrefabPosition(entity) + Vector3.up * heightAtCenter;
                Vector3 eulerAngles = entityDisplay.GetEulerAngles(entity);
                IDisplayInstance display;
                // Fill definitions become a grid of randomly chosen prefabs under a fixed debris
                // parent prefab; all other definitions become a single prefab.
                if (!(displayType is MapObjectFillRandomPrefabDisplay fillDisplay))
                {
                    display = entity is IPositionChangeAndProvider positionChangeRequester ? new MovingPrefabDisplayContainer(entityDisplay.GetPrefabName(entity), position, eulerAngles, entityDisplay.GetObjectName(entity), positionChangeRequester) : new PrefabDisplayContainer(entityDisplay.GetPrefabName(entity), position, eulerAngles, entityDisplay.GetObjectName(entity));
                }
                else
                {
                    display = new FillPrefabDisplayContainer(fillDisplay.GetPrefabNames(entity), "MapObjects/Debris/DebrisParentPrefab", position, eulerAngles, entityDisplay.GetObjectName(entity));
                }

                // Parent choice: city tiles first, then citizen definitions, then anything that is
                // not a city map object goes to envParent, including entities without a
                // MapObjectType. City map objects get null, which PrefabDisplayManager replaces
                // with its own transform.
                var mapEntityType = (entity as TypedMapEntity)?.MapEntityType;
                Transform parent = null;
                if (mapEntityType?.Key == "citytile")
                {
                    parent = cityTilesParent;
                }
                else if (displayType is CitizenDisplayDef)
                {
                    parent = citizensParent;
                }
                else if ((mapEntityType as MapObjectType)?.IsCity != true)
                {
                    parent = envParent;
                }
                AddPrimarePrefabDisplay(entity, display, parent);
            }
        }

        /// <summary>
        /// Undoes DisplayEntity, choosing the sub-manager from the entity's current active
        /// definition. It does nothing when the entity has no active definition or no linked
        /// display, so hiding twice, or hiding an entity that tags kept hidden, has no effect.
        /// </summary>
        protected void HideEntity(IDisplayedEntity entity)
        {
            IEntityDisplayDefinition displayType;
            if ((displayType = entity.Display?.GetActiveDisplay(entity)) == null)
            {
                return;
            }
            IDisplayInstance display;
            if ((display = entityToDisplay.GetOrDefault(entity)) == null)
            {
                return;
            }
            // Units also leave the unit display manager. Connected map objects go to the wall
            // manager when they have any MapObjectComponentWall component, and to the roads
            // manager otherwise.
            if (entity is Unit unit && displayType is IUnitDisplayDefinition)
            {
                PrefabDisplayManager.RemoveDisplay(display);
                mapDisplay.unitDisplay.UnitRemoved(unit);
            }
            else if (entity is MapObject mapObj && displayType is IConnectedObjectDisplayDefinition)
            {
                ((mapObj.GetComponentsOfType<MapObjectComponentWall>().IsEmpty()) ? RoadsDisplayManager : WallDisplayManager).RemoveDisplay((IConnectedDisplayInstance) display);
            }
            else if (displayType != null)
            {
                PrefabDisplayManager.RemoveDisplay(display);
            }

            // Unlinks both directions and unregisters the entity script, whichever manager
            // destroyed the display.
            entityToDisplay.Remove(entity);
            displayToEntity.Remove(display);
            RemoveEntityGameObj(entity);
        }

        /// <summary>
        /// Overwrites any earlier link for the same entity or the same display.
        /// </summary>
        protected void LinkEntityToDisplay(IDisplayedEntity entity, IDisplayInstance display)
        {
            entityToDisplay[entity] = display;
            displayToEntity[display] = entity;
        }

        /// <summary>
        /// Runs after the GameObject exists. An IMapEntityScript already on the prefab is reused
        /// but not initialized here. A new script is added only when the definition asks for one:
        /// MapObjectScript for map objects and MapEntityScript for everything else. Any script
        /// found or added is registered with the script manager.
        /// </summary>
        protected void AddEntityGameObj(IDisplayedEntity entity, IDisplayInstance display, GameObject displayObj)
        {
            var entityDisplay = entity.Display.GetActiveDisplay(entity);
            IMapEntityScript entityScript = displayObj.GetComponent<IMapEntityScript>();
            if (entityScript == null && entityDisplay.IsNeedsScript)
            {
                if (entity is MapObject)
                {
                    entityScript = displayObj.AddComponent<MapObjectScript>();
                }
                else
                {
                    entityScript = displayObj.AddComponent<MapEntityScript>();
                }
                if (entityScript != null)
                {
                    entityScript.Initialize(display, entity);
                }
            }
            if (entityScript != null)
            {
                scriptsManager.EntityScriptAdded(entity, entityScript);
            }

            // The cached material goes on the renderer named by MapEntityRendererRefs; prefabs
            // without that component keep their own material.
            if (entityDisplay is IEntityRandomTextureDisplay entityRandomTextureDisplay)
            {
                MapEntityRendererRefs mapEntityRenderers = displayObj.GetComponent<MapEntityRendererRefs>();
                if (mapEntityRenderers != null)
                {
                    mapEntityRenderers.Renderer.material = GetMaterial(entityRandomTextureDisplay, entity);
                }
            }
            if (entity is TypedMapEntity typedEntity)
            {
                var type = typedEntity.MapEntityType;
                // Both minimap markers are children of the display object, so they are destroyed
                // with it.
                if (!string.IsNullOrEmpty(type.MinimapColor))
                {
                    // color icon

                    Color color = ConfigUtils.ParseColor(type.MinimapColor);
                    // The colour marker is scaled by the type's MinimapColorSize.
                    SpriteRenderer iconColor = Infrastructure.Utils.InstantiateChild(ResourceLoader<SpriteRenderer>.GetResource("Prefabs/Minimap", "MinimapIconColorPrefab"), displayObj.transform);
                    iconColor.color = color;
                    iconColor.transform.localScale = type.MinimapColorSize;
                }
                if (type.MinimapIcon != null)
                {
                    var prefabTransform = ResourceLoader<Transform>.GetResource("Prefabs/Minimap", "MinimapObjectIconPrefab");
                    Transform iconTransform = Infrastructure.Utils.InstantiateChild(prefabTransform, displayObj.transform);
                    iconTransform.GetComponentInChildren<SpriteRenderer>().sprite = type.MinimapIcon;
                    // The sprite icon keeps its prefab's own scale.
                    iconTransform.transform.localScale = prefabTransform.transform.localScale;
                }
            }

            // Flat collider covering the object's footprint: a type Size of (3, 2) gives a box 3
            // wide, 0.2 high and 2 deep, centred on the object's origin.
            if (entity is MapObject mapObj && mapObj.Type.AddCollider)
            {
                var box = displayObj.AddComponent<BoxCollider>();
                box.size = new Vector3(mapObj.Type.Size.x, 0.2f, mapObj.Type.Size.y);
            }
        }

        /// <summary>
        /// Only the script registration is undone here; the GameObject is destroyed by whichever
        /// sub-manager holds it.
        /// </summary>
        protected void RemoveEntityGameObj(IDisplayedEntity entity)
        {
            scriptsManager.EntityScriptRemoved(entity);
        }

        /// <summary>
        /// One material per prefab and texture pair; CreateMaterial is the factory for a pair not
        /// yet cached.
        /// </summary>
        protected Material GetMaterial(IEntityRandomTextureDisplay randomTextureDisplay, IDisplayedEntity entity)
        {
            var prefabName = randomTextureDisplay.GetPrefabName(entity);
            var textureName = randomTextureDisplay.GetTextureName(entity);
            return materials.GetOrAddNew(prefabName).GetOrAddFunc(textureName, () => CreateMaterial(prefabName, textureName));
        }

        protected Material CreateMaterial(string prefabName, string textureName)
        {
            var obj = ResourceLoader<MapEntityRendererRefs>.GetResource("Prefabs", prefabName);
            // Copies the prefab's shared material so that setting _MainTex changes neither the
            // prefab nor other entities using it.
            var newMaterial = new Material(obj.Renderer.sharedMaterial);
            var texture = Infrastructure.Utils.GetTexture("Textures/MapEntities", textureName);
            newMaterial.SetTexture("_MainTex", texture);
            return newMaterial;
        }

        /// <summary>
        /// Handles a tag toggled on one tile, and only map objects on that tile are considered. The
        /// condition is true for objects carrying the tag and also for objects whose Tags is null.
        /// Hiding always runs, while showing is skipped for objects already linked to avoid the
        /// re-display log. Showing calls DisplayEntity directly, without EntityAdded's tag check.
        /// </summary>
        protected void HideTagsChanged(string tag, GridPosition pos, bool isHidden)
        {
            foreach (var obj in map.ObjectsManager.GetObjectsInTile(pos))
            {
                if (obj.Tags?.Contains(tag) != false)
                {
                    if (isHidden)
                    {
                        HideEntity(obj);
                    }
                    else if (!entityToDisplay.ContainsKey(obj))
                    {
                        DisplayEntity(obj);
                    }
                }
            }
        }
    }
}
