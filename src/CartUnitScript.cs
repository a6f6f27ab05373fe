/*
 * Shows a cart unit's load. When the unit is initialized, its first transporter component is read,
 * and a prefab chosen by the carried item type is instantiated under a placeholder. An empty
 * inventory, a missing prefab path or a failed load leaves the cart showing no contents.
 */
using Infrastructure;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
	public class CartUnitScript : UnitScript
	{
		[SerializeField]
		protected Transform contentsPlaceholder;

		public override void Initialize(IUnitDisplayInstance unitDisplay, Unit unit, UnitDisplayManager unitDisplayManager)
		{
			base.Initialize(unitDisplay, unit, unitDisplayManager);
			UnitComponentTransporter transporter = unit.GetComponentsOfType<UnitComponentTransporter>().FirstOrDefault();
			if (transporter != null)
			{
				SetContents(transporter);
			}
		}

		private void SetContents(UnitComponentTransporter transporter)
		{
			// An empty inventory leaves the cart without contents.
			if (!transporter.TotalInventory.Items.Any())
			{
				return;
			}
			// Only the first inventory item's type picks the prefab, so a mixed load shows just
			// that item.
			string resourcePath = transporter.TotalInventory.Items.First().ItemType.CartPrefab;
			if (string.IsNullOrEmpty(resourcePath))
			{
				return;
			}
			GameObject obj = ResourceLoader<GameObject>.GetResource("Prefabs/CartItems", resourcePath, false);
			if (obj == null)
			{
				return;
			}
			Transform placeHolder = contentsPlaceholder ?? transform;
			// The contents are placed at the placeholder's position and parented to it, but they
			// take the cart's own rotation.
			Instantiate(obj, placeHolder.position, transform.rotation, placeHolder);
		}
	}
}
