/*
 * Shows a research grid as one node view per cell inside a scrolling UI and hides off-screen
 * cells. Initialize builds the views once in x-major order. RefreshNodes later pushes new data
 * into the same views, so its grid must match the initialized dimensions. In static mode the
 * layout group is switched off and a fixed size is kept. LateUpdate then hides cells outside the
 * viewport whenever the scroll position changes.
 */
using Infrastructure;

using System;

using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    public class ResearchGraphScript : MonoBehaviour
    {
        [SerializeField] private RectTransform grid;
        [SerializeField] private RectTransform scrollContent;
        [SerializeField] private RectTransform viewportRect;
        [SerializeField] private ResearchNodeScript nodePrefab;
        [SerializeField] private LayoutElement layoutElement;
        [SerializeField] private GridLayoutGroup gridLayout;

        //settings
        private Action<ResearchType> selectAction;
        // data
        private ResearchGraphNode[,] nodes;
        private ResearchNodeScript[,] scripts;
        private bool setStatic = false;
        /// <summary>
        /// Negative infinity never equals a real scroll position, so setting this makes the next
        /// LateUpdate re-evaluate every cell.
        /// </summary>
        private Vector2 lastScrollPos;

        private void LateUpdate()
        {
            if (lastScrollPos != scrollContent.anchoredPosition)
            {
                lastScrollPos = scrollContent.anchoredPosition;
                foreach (Transform childT in grid)
                {
                    var child = childT.gameObject;
                    var rt = child.GetComponent<RectTransform>();
                    // In dynamic mode every cell is shown, because the active grid layout would
                    // otherwise reflow the remaining cells around hidden ones.
                    bool visible = setStatic == false || IsRectTransformOverlapping(viewportRect, rt);
                    if (child.activeSelf != visible)
                    {
                        child.SetActive(visible);
                    }
                }
            }
        }

        public static bool IsRectTransformOverlapping(RectTransform rectA, RectTransform rectB)
        {
            Vector3[] cornersA = new Vector3[4];
            Vector3[] cornersB = new Vector3[4];

            rectA.GetWorldCorners(cornersA);
            rectB.GetWorldCorners(cornersB);

            // Corner 0 is bottom-left and corner 2 is top-right in world space. The strict
            // comparisons mean rects that only touch at an edge do not count as overlapping.
            Vector2 minA = cornersA[0];
            Vector2 maxA = cornersA[2];
            Vector2 minB = cornersB[0];
            Vector2 maxB = cornersB[2];

            return (minA.x < maxB.x && maxA.x > minB.x &&
                    minA.y < maxB.y && maxA.y > minB.y);
        }

        // -------------------- public API
        public void Initialize(ResearchGraphNode[,] nodes, Action<ResearchType> selectAction)
        {
            this.selectAction = selectAction;
            this.nodes = nodes;
            scripts = new ResearchNodeScript[nodes.SizeX(), nodes.SizeY()];
            grid.DestroyChildren();
            
            for (int x = 0; x < nodes.SizeX(); x++)
            {
                for (int y = 0; y < nodes.SizeY(); y++)
                {
                    CreateNode(x, y);
                }
            }
        }

        public void RefreshNodes(ResearchGraphNode[,] nodes)
        {
            this.nodes = nodes;
            for (int x = 0; x < nodes.SizeX(); x++)
            {
                for (int y = 0; y < nodes.SizeY(); y++)
                {
                    scripts[x, y].RefreshNode(nodes[x, y]);
                }
            }
        }

        public void SetDynamicSize()
        {
            layoutElement.enabled = false;
            gridLayout.enabled = true;
            setStatic = false;
            lastScrollPos = Vector2.negativeInfinity;
        }

        public void SetStaticSize()
        {
            // Freezes the grid's current size so the scroll area keeps its extent once the grid
            // layout is disabled. The grid must already be laid out when this runs.
            layoutElement.preferredWidth = grid.rect.width;
            layoutElement.preferredHeight = grid.rect.height;
            layoutElement.enabled = true;
            gridLayout.enabled = false;
            setStatic = true;
            lastScrollPos = Vector2.negativeInfinity;
        }

        public void ResetVisibility()
        {
            lastScrollPos = Vector2.negativeInfinity;
        }

        // -------------------- Misc
        private void CreateNode(int x, int y)
        {
            var script = Utils.InstantiateChild(nodePrefab, grid);
            script.Initialize(nodes[x, y], GetItemActions(nodes[x, y].dataNode.research));

            scripts[x, y] =  script;
        }

        private int GetChildIndex(int x, int y)
        {
            return x * nodes.SizeY() + y;
        }

        protected UnityActions GetItemActions(ResearchType research)
        {
            return new UnityActions
            {
                onClick = research == null ? null : () => selectAction(research),
            };
        }
    }
}
