/*
 * Holds the blimp sprite and can snap it back to its parent's origin.
 */
using UnityEngine;

namespace Alsatix.Monocles
{
    public class MapBlimp : MonoBehaviour
    {
        public UISprite Sprite;

        public void ResetSprite()
        {
            Sprite.transform.localPosition = Vector3.zero;
        }
    }
}
