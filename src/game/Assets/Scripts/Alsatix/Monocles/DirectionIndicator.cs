using UnityEngine;

namespace Alsatix.Monocles
{
    /// <summary>
    /// A object that shows a direction for where a hidden object is located when that hidden object is off screen
    /// </summary>
    public class DirectionIndicator : MonoBehaviour
    {
        // Adjusted position
        public Vector3 AdjViewportPoint;

        public GameObject IndicatorIcon;

        // Player camera
        public Camera PlayerCamera;

        // Renderers that control
        public Renderer[] Renderers;

        // Sprite renderer that indicates what direction the object is
        public SpriteRenderer SpecificIndicator;

        // Object we are tracking
        public GameObject Tracking;
        public Vector3 ViewportPoint;

        /// <summary>
        /// Create a new animating indicator
        /// </summary>
        public void SetData(GameObject toTrack, Camera cam, Sprite sprite)
        {
            Tracking = toTrack;
            PlayerCamera = cam;

            SpecificIndicator.sprite = sprite;
        }

        /// <summary>
        /// LateUpdate runs after this frame's movement. Viewport coordinates span 0 to 1 on screen;
        /// any axis outside that shows the arrow.
        /// </summary>
        void LateUpdate()
        {
            if (Tracking == null || PlayerCamera == null)
            {
                HideIndicator();
                return;
            }

            // Track it so characters can't go off-screen
            ViewportPoint = PlayerCamera.WorldToViewportPoint(Tracking.transform.position);

            // If this works, show it, otherwise hide it
            if (ViewportPoint.x > 1
                || ViewportPoint.y > 1
                || ViewportPoint.x < 0
                || ViewportPoint.y < 0)
                ShowIndicator();
            else
                HideIndicator();
        }

        /// <summary>
        /// Show the arrow pointing in the direction of the object
        /// </summary>
        void ShowIndicator()
        {
            // Shown only for off-screen points, so the direction from the center is never zero and
            // the ratios below never divide by zero.
            AdjViewportPoint = ViewportPoint;

            // Clamp the viewport point to 1
            AdjViewportPoint -= new Vector3(0.5f, 0.5f, ViewportPoint.z);
            // Subtracting ViewportPoint.z zeroes depth so normalizing uses only the screen
            // direction; the depth is added back below.
            AdjViewportPoint.Normalize();

            // Get the angle (in the same space) from which we're pointing
            var angle = Mathf.Atan2(AdjViewportPoint.y, AdjViewportPoint.x) * 180 / Mathf.PI;

            // Now normalize to either end of the X/Y axis (so the indicator is always on the edge of the screen)
            if (Mathf.Abs(AdjViewportPoint.x) > Mathf.Abs(AdjViewportPoint.y))
            {
                // Dividing by the larger component puts the point on the square's edge: (0.8, 0.6)
                // becomes (1, 0.75).
                var ratio = 1 / Mathf.Abs(AdjViewportPoint.x);
                AdjViewportPoint *= ratio;
            }
            else
            {
                var ratio = 1 / Mathf.Abs(AdjViewportPoint.y);
                AdjViewportPoint *= ratio;
            }

            // Pad it a little bit
            AdjViewportPoint /= 2.0f;
            // Halving and re-centering maps the -1 to 1 square back to viewport space: (1, 0.75)
            // becomes (1, 0.875).
            AdjViewportPoint += new Vector3(0.5f, 0.5f, ViewportPoint.z);

            transform.position = PlayerCamera.ViewportToWorldPoint(AdjViewportPoint);

            // The whole indicator turns to the angle while the icon is reset so it stays upright.
            transform.localRotation = Quaternion.Euler(0, 0, angle);
            IndicatorIcon.transform.rotation = Quaternion.identity;

            SetRenderersToActiveState(true);
        }

        /// <summary>
        /// Hide the indicator
        /// </summary>
        void HideIndicator()
        {
            SetRenderersToActiveState(false);
        }

        void SetRenderersToActiveState(bool state)
        {
            for (var i = 0; i < Renderers.Length; i++)
            {
                Renderers[i].enabled = state;

                // If we're tracking something, set the layer since they're all 2D and don't belong in the game
                if (Tracking != null)
                    Renderers[i].gameObject.layer = Tracking.layer;
            }
        }
    }
}
