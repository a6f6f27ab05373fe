/*
 * Spawns a model for a cart's load when the cart is displayed, chosen by the CartPrefab of the
 * first item type in the cart's contents.
 */
using UnityEngine;
using Infrastructure;
using System.Linq;



namespace RalsaNo {
	public class TransportCartScript : MapEntityScript {
		[SerializeField] protected Transform contentsPlaceholder;
		public Transform ContentsPlaceholder { get { return contentsPlaceholder; } }

		NewTransportCart cart;


		public override void Initialize(IDisplayInstance displayInstance, IDisplayedEntity cart) {
			base.Initialize(displayInstance, cart);

			this.cart = cart as NewTransportCart;


			SetContents();
		}

		void SetContents() {
			// Needs at least one item; an empty prefab name or a missing resource leaves the cart
			// without a load model.
			string prefabName = cart.Contents.Items.First().ItemType.CartPrefab;
			if (string.IsNullOrEmpty(prefabName)) {
				return;
			}

			GameObject contentsPrefab = ResourceLoader<GameObject>.GetResource("Prefabs/CartItems", prefabName);
			if (contentsPrefab == null) {
				return;
			}

			// Without a placeholder the load sits at the cart's own origin, taking the cart's
			// rotation.
			Transform parentTransform = contentsPlaceholder ?? transform;
			Instantiate(contentsPrefab, parentTransform.position, transform.rotation, parentTransform);
		}
	}
}
