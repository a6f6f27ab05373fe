/*
 * Shows a named set of tile highlights on a map, mainly for debugging. The static Create method
 * builds a marker object, stores its map and positions, and spawns one highlight prefab per
 * position. A static dictionary keeps one marker per id, so creating an id again replaces the old
 * marker. Each marker removes its own entry from that dictionary when it is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class DebugTileMarker: MonoBehaviour{
		/// <summary>
		/// Maps each id to its live marker. Create overwrites an entry, and OnDestroy removes it,
		/// but only while the entry still points at the destroyed instance.
		/// </summary>
		protected static Dictionary<string,DebugTileMarker> activeMarkers = new ();

		// when this is destroyed, prevent leak
		// helps if we had marker running until app quit (remove from static dict)
		private void OnDestroy(){
			// Unity runs Destroy at the end of the frame, so Create has already stored the
			// replacement marker under this id by the time the old one gets here; the identity
			// check keeps that new entry.
			if (activeMarkers.TryGetValue(id, out var current) && current == this)
				activeMarkers.Remove(id);
		}
		
		public static void Create(string id, MapInstance map, IEnumerable<GridPosition> positions){
			if (activeMarkers.ContainsKey(id))
				RemoveMarker(id);

			var described = new GameObject("DebugMarker - "+id).AddComponent<DebugTileMarker>();
			described.Initialize(id,map,positions);
			described.CreateHighlights();
			activeMarkers[id] = described;
		}


		public static void RemoveMarker(string id){
			if (!activeMarkers.ContainsKey(id)) return;
			var described = activeMarkers[id];
			// The highlights are children of this object, so destroying it removes them as well;
			// the explicit call also empties the tracking dictionary right away.
			described.DestroyPreviews();
			Destroy(described.gameObject);
		}

		// game object local vars

		protected MapInstance map;
		protected string id;

		protected IEnumerable<GridPosition> positions;
			

		protected void Initialize(string id, MapInstance map, IEnumerable<GridPosition> positions){
			this.id = id;
			this.map = map;
			this.positions = positions;
		}

		// previewing
		protected Dictionary<GridPosition, UnityEngine.GameObject> highlights = new ();

		protected void CreateHighlights(){
			DestroyPreviews();
			// positions is enumerated here, not in Initialize, so a lazy sequence is evaluated at
			// this point.
			foreach (GridPosition position in positions){
				var highlight = CreateHighlight(position);
				highlights[position] = highlight;
			}
		}

		/// <summary>
		/// Destroys game objects that were in-game for previews.
		/// </summary>
		
		protected virtual void DestroyPreviews(){
			foreach (var highlight in highlights.Values){
				Destroy(highlight);
			}

			highlights.Clear();
		}

		protected virtual UnityEngine.GameObject CreateHighlight(GridPosition pos){
			GameObject prefabSrc = ResourceLoader<GameObject>.GetResource("Prefabs/Markers", "TileHighlightPrefab");

			// The highlight is lifted 0.01 above the floor height of its tile so it sits just over
			// the floor surface.
			float yValue = 0.01f + map.FloorHeightManager.GetHeight(pos);
			
			GameObject highlight = Instantiate(prefabSrc, pos.ToWorldCenter().ToVector3(yValue), prefabSrc.transform.rotation);
			highlight.transform.SetParent(this.transform);

			return highlight;
		}

	}
}
