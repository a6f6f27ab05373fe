/*
 * Shows one map destination with its biome title and picture, a resource row, trait slabs,
 * difficulty skulls and lock markers. Initialize needs an image index as the first extra property.
 * Refresh rebuilds the resource and trait children from scratch on every call.
 */
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
	public class DestinationSelectionSlabScript : SlabBaseScript<MapGenParams>, ISlab<MapGenParams>
	{
		[SerializeField]
		private TextMeshProUGUI title;
		[SerializeField]
		private Image mapImage;
		[SerializeField]
		private GridLayoutGroup relicSlabs;
		[SerializeField]
		private GameObject[] skullsList;
		[SerializeField]
		private GameObject largeSkull;
		[SerializeField]
		private HoverFromKey lockedHover;
		[SerializeField]
		private GameObject[] lockedElements;
		[SerializeField]
		private TextMeshProUGUI difficultyText;
		[SerializeField]
		private HoverFromKey difficultyHover;
		[SerializeField]
		private Transform resourcesContainer;
		[SerializeField]
		private DestinationSelectResourceSlabScript resourcePrefab;
		[SerializeField]
		private GameObject disabledMarker;

		private int imgIndex;

		public void Initialize(MapGenParams obj, UnityActions actions, params object[] properties)
		{
			this.Initialize(actions, obj);
			imgIndex = (int)properties[0];
			Refresh();
		}

		public override void Refresh()
		{
			title.text = obj.biome.Name;
			// The index wraps over the biome's sprites; with an index of 7 and 3 sprites, sprite 1
			// is used.
			mapImage.sprite = obj.biome.Sprites[imgIndex % obj.biome.Sprites.Length];
			resourcesContainer.DestroyChildren();
			foreach ((MapSpawnType res, int amount) in obj.resourceSpawnInstance.resourceLevels)
			{
				// Only spawn types whose resource is an ItemType get a row.
				if (res.ResourceItem is ItemType itemType)
				{
					DestinationSelectResourceSlabScript newScript = Utils.InstantiateChild(resourcePrefab, resourcesContainer);
					ColorUtility.TryParseHtmlString(GetColor(amount), out Color color);
					newScript.Initialize(itemType, amount, color);
				}
			}
			relicSlabs.transform.DestroyChildren();
			IconTextSlabScript traitPrefab = ResourceLoader<IconTextSlabScript>.GetResource("Prefabs/UI/Slabs", "MapTraitSlabPrefab");
			foreach (MapTraitType trait in obj.mapTraits)
			{
				IconTextSlabScript traitObj = Utils.InstantiateChild(traitPrefab, relicSlabs.transform);

				IconTextSlabData data = new IconTextSlabData(trait.Icon, trait.Key, "", trait.Hover);
				traitObj.Initialize(data);
			}
			bool unlocked = obj.biome.IsUnlocked();

			int numSkulls = skullsList.Length;
			difficultyText.text = "x" + obj.mapDifficulty;
			for (int i = 0; i < numSkulls; i++)
			{
				// When the difficulty fits within the skull count, that many skulls are lit. For
				// example, with 3 skulls and difficulty 2, skulls 0 and 1 are shown; with
				// difficulty 5 only the large skull is shown. A locked biome shows no skulls.
				skullsList[i].SetActive(unlocked && obj.mapDifficulty <= numSkulls && obj.mapDifficulty > i);
			}
			largeSkull.SetActive(unlocked && obj.mapDifficulty > numSkulls);

			foreach (GameObject element in lockedElements)
			{
				element.SetActive(!unlocked);
				element.SetHover(null, obj.biome.LockedMessage);
			}

			int startingThreat = EnemySpawnUtils.GetStartingThreat(obj.mapDifficulty);
			difficultyHover.SetTexts(TextUtils.GetText("windows.destinationselect.mapdifficulty-title"), TextUtils.GetText("windows.destinationselect.mapdifficulty-hover", startingThreat));

			// The locked hover is only set while the biome is locked.
			if (!unlocked)
			{
				lockedHover.SetTexts(null, obj.biome.LockedMessage);
			}
		}

		protected string GetColor(int amount)
		{
			// Amounts 1, 2, 4 and 5 each get a colour string; any other amount, 3 included, falls
			// to the default.
			switch (amount)
			{
				case 1:
					return "#E27D7F";
				case 2:
					return "#FFD57E";
				case 4:
				case 5:
					return "#7DE286";
				default:
					return "#00000000";
			}
		}

		protected override void OnSetEnabled(bool value)
		{
			// A disabled slab shows its marker and stops taking canvas input before the base
			// handling runs.
			if (!value)
			{
				disabledMarker.SetActive(true);
				gameObject.SetCanvasInteractive(false);
			}
			else
			{
				disabledMarker.SetActive(false);
				gameObject.SetCanvasInteractive(true);
			}
			base.OnSetEnabled(value);
		}
	}

}
