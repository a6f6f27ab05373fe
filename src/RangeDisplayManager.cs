/*
 * Draws flat circular range overlays on the map and tracks which ones are shown. Each overlay is a
 * triangle-fan mesh built from a RangeDisplayMetadata and parented under one shared object beneath
 * the map transform. Shown overlays are keyed by their metadata instance. Each map object gets one
 * cached metadata, so showing the same building twice replaces its overlay instead of adding a
 * second one.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class RangeDisplayManager
    {
        #region Private vars

        protected Transform rangeDisplayParentTransform;
        /// <summary>
        /// RangeDisplayMetadata has no Equals override, so keys match by reference: only the same
        /// instance finds an existing overlay.
        /// </summary>
        protected Dictionary<RangeDisplayMetadata, GameObject> displayedRanges = new Dictionary<RangeDisplayMetadata, GameObject>();
        /// <summary>
        /// Caches the metadata made for each building so HideRange(MapObject) can find its overlay
        /// again.
        /// </summary>
        protected Dictionary<MapObject, RangeDisplayMetadata> buildingsDisplayed = new Dictionary<MapObject, RangeDisplayMetadata>();

        #endregion

        #region Lifecycle

        public RangeDisplayManager(Transform mapTransform)
        {
            rangeDisplayParentTransform = new GameObject("RangeDisplayParent").transform;
            rangeDisplayParentTransform.SetParent(mapTransform);
        }

        #endregion

        #region Interface - Public methods

        /// <summary>
        /// Displays a range display if none exists. Otherwise the old one is destroyed and the new one is created.
        /// </summary>
        public void DisplayRange(RangeDisplayMetadata metadata)
        {
            if (displayedRanges.ContainsKey(metadata))
            {
                UnityEngine.Object.Destroy(displayedRanges[metadata]);
            }

            var display = CreateRangeDisplayObject(metadata);
            displayedRanges[metadata] = display;
        }

        public void HideRange(RangeDisplayMetadata metadata)
        {
            if (displayedRanges.ContainsKey(metadata))
            {
                UnityEngine.Object.Destroy(displayedRanges[metadata]);
                displayedRanges.Remove(metadata);
            }
        }

        /// <summary>
        /// Skips buildings whose type has no positive display range. The metadata is made on the
        /// first call from the centre and range of the building and then reused, so a later range
        /// change shows only after HideRange clears the cache.
        /// </summary>
        public void DisplayRange(MapObject obj)
        {
            if (obj.Type.RangeDisplayRange <= 0)
            {
                return;
            }

            if (!buildingsDisplayed.ContainsKey(obj))
            {
                buildingsDisplayed[obj] = new RangeDisplayMetadata(obj.CenterPosition, obj.Type.RangeDisplayRange);
            }

            DisplayRange(buildingsDisplayed[obj]);
        }

        /// <summary>
        /// Removes both the overlay and the cached metadata, so the next DisplayRange(obj) builds
        /// fresh metadata.
        /// </summary>
        public void HideRange(MapObject obj)
        {
            if (buildingsDisplayed.ContainsKey(obj))
            {
                HideRange(buildingsDisplayed[obj]);
                buildingsDisplayed.Remove(obj);
            }
        }

        #endregion

        #region Private - Creation methods

        protected GameObject CreateRangeDisplayObject(RangeDisplayMetadata metadata)
        {
            var mesh = GetRangeDisplayMesh(metadata);
            var material = GetRangeDisplayMaterial(metadata);
            var displayInstance = GameUtils.CreateObjectFromMesh(mesh, "RangeDisplay " + metadata.center, material, metadata.center.ToVector3(metadata.height), parent: rangeDisplayParentTransform);
            displayInstance.layer = LayerMask.NameToLayer("Overlay");
            return displayInstance;
        }

        /// <summary>
        /// Splits the circle into slices whose rim edge is about 0.4 units long. Example: range 4
        /// gives 2π·4/0.4 ≈ 62.8, rounded to 63 slices of about 5.71 degrees, with 127 vertices and
        /// 189 triangle indices.
        /// </summary>
        protected Mesh GetRangeDisplayMesh(RangeDisplayMetadata metadata)
        {
            var sliceEdgeLength = 0.4f;
            var pieCount = Mathf.RoundToInt(2f * Mathf.PI * metadata.range / sliceEdgeLength);
            var angleDegrees = 360f / pieCount;

            var vertexCount = pieCount * 2 + 1;
            var vertices = new Vector3[vertexCount];
            var triangles = new int[pieCount * 3];
            var uvs = new Vector2[vertexCount];
            // Vertex 0 is the centre. Each slice owns two rim vertices, so slices share only the
            // centre and each maps u from 0 to 1 across its edge, with v running from 0 at the
            // centre to 1 at the rim.
            vertices[0] = Vector3.zero;
            uvs[0] = new Vector2(0.5f, 0f);
            var currDir = Vector3.forward * metadata.range;
            for (int i = 0; i < pieCount; i++)
            {
                var bottomLeft = i * 2 + 1;
                vertices[bottomLeft] = currDir;
                // Rotating about the up axis keeps every rim vertex in the horizontal plane, at
                // the range distance from the centre.
                currDir = (Quaternion.AngleAxis(angleDegrees, Vector3.up) * currDir);
                vertices[bottomLeft + 1] = currDir;
                uvs[bottomLeft] = new Vector2(0, 1);
                uvs[bottomLeft + 1] = new Vector2(1, 1);

                var newContainerIndex = i * 3;
                triangles[newContainerIndex] = 0;
                triangles[newContainerIndex + 1] = bottomLeft;
                triangles[newContainerIndex + 2] = bottomLeft + 1;
            }

            var mesh = new Mesh
            {
                vertices = vertices,
                triangles = triangles,
                uv = uvs
            };

            return mesh;
        }

        protected Material GetRangeDisplayMaterial(RangeDisplayMetadata metadata)
        {
            var mat = ResourceLoader<Material>.GetResource("Materials", "RangeDisplayMaterial", false);
            return mat;
        }

        #endregion

        /// <summary>
        /// One overlay: its centre, its radius in world units and the height at which the mesh is
        /// placed.
        /// </summary>
        public class RangeDisplayMetadata
        {
            public WorldPosition center;
            public float range;
            public float height;

            public RangeDisplayMetadata(WorldPosition center, float range, float height = 0f)
            {
                this.center = center;
                this.range = range;
                this.height = height;
            }
        }
    }
}
