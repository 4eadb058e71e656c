/*
 * Assigns a catalog sprite to a renderer and gives it the next value from a sorting order counter
 * shared by all instances.
 */
using UnityEngine;

namespace Alsatix.Monocles {
    public class SortedSprite : MonoBehaviour {
        public SpriteRenderer Renderer;

        /// <summary>
        /// Static, so every instance draws from it. Assigned orders run from -100 to -2, then the
        /// counter wraps back to -100 and orders repeat.
        /// </summary>
        private static int order = -100;

        public void SetSpriteInfo(string spriteName) {
            Sprite s = SpriteCatalog.Instance.GetSprite(spriteName);
            Renderer.sprite = s;
            Renderer.sortingOrder = order;
            order++;
            if (order >= -1) {
                order = -100;
            }
        }
    }
}
