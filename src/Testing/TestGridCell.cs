/*
 * Holds the sprites a test grid cell toggles: flow arrow, terrain block and wall.
 */
using UnityEngine;

namespace Testing {
    public class TestGridCell : MonoBehaviour {
        public SpriteRenderer arrow;
        public SpriteRenderer blocked;
        public SpriteRenderer wall;
    }
}
