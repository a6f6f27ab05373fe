/*
 * Renders one research grid cell as an optional research slab, a horizontal line and stacked
 * connector images. Initialize builds the visuals from the cell's data, creating one full-size
 * image per connection number with the matching sprite. RefreshNode later only recolours those
 * images.
 */
using Infrastructure;


using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    public class ResearchNodeScript : MonoBehaviour
    {
        [SerializeField] private GameObject connectorsArea;
        [SerializeField] private ResearchSlabScript researchSlab;
        [SerializeField] private Image horizontalConnection;
        [SerializeField] private Sprite[] connectorSprites;
        [SerializeField] private Color activeConnectionColor = Color.white;
        [SerializeField] private Color inactiveConnectionColor = Color.white;
        private ResearchGraphNode node;
        /// <summary>
        /// Indexed by connection number and sized to the sprite array. Entries stay null for
        /// numbers the cell does not use.
        /// </summary>
        private Image[] images;

        public void Initialize(ResearchGraphNode node, UnityActions actions)
        {
            this.node = node;
            horizontalConnection.gameObject.SetActive(node.dataNode.isHorizontalConnection);
            horizontalConnection.color = node.dataNode.isHorizontalActive ? activeConnectionColor : inactiveConnectionColor;
            if (node.dataNode.research == null)
            {
                // Empty cells have no research, so their slab is removed rather than initialized.
                Destroy(researchSlab.gameObject);
            }
            else
            {
                researchSlab.Initialize(node.dataNode.research, actions);
            }
            SetConnectors();
        }

        public void RefreshNode(ResearchGraphNode newNode)
        {
            this.node = newNode;

            // Only connections that existed at Initialize have images, so the new node is expected
            // to carry the same connection numbers.
            foreach (var connection in node.connections.Connections)
            {
                SetConnectorColor(images[connection], connection);
            }
            horizontalConnection.color = node.dataNode.isHorizontalActive ? activeConnectionColor : inactiveConnectionColor;
        }

        private void SetConnectors()
        {
            connectorsArea.transform.DestroyChildren();
            images = new Image[connectorSprites.Length];
            foreach (var connection in node.connections.Connections)
            {
                SetConnector(connection);
            }
        }

        private void SetConnector(int index)
        {
            var sprite = connectorSprites[index];
            var go = new GameObject("Connector", typeof(RectTransform));
            go.transform.SetParent(connectorsArea.transform);
            go.transform.localScale = Vector3.one;
            RectTransform childRect = go.transform as RectTransform;
            // Stretches the connector over the whole area so every sprite lines up on the same
            // cell.
            childRect.anchorMin = Vector2.zero;
            childRect.anchorMax = Vector2.one;
            childRect.offsetMin = Vector2.zero;
            childRect.offsetMax = Vector2.zero;

            var image = go.AddComponent<Image>();
            images[index] = image;
            image.sprite = sprite;
            SetConnectorColor(image, index);
        }

        private void SetConnectorColor(Image image, int index)
        {
            bool active = node.connections.IsConnectionActive(index);
            image.color = active ? activeConnectionColor : inactiveConnectionColor;
            if (active == true)
            {
                // Later siblings draw on top, so active lines end up over inactive ones where they
                // overlap.
                image.transform.SetAsLastSibling();
            }
        }
    }
}
