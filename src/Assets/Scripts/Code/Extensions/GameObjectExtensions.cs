/*
 * Moves a GameObject and its child tree onto a render layer, then points every Light under it at a
 * companion layer five above a given layer and limits which level wall layers those lights reach.
 * The layer walk runs first and the light pass second. The light pass uses
 * GetComponentsInChildren, so it also reaches lights inside subtrees that the layer walk skipped.
 */
using UnityEngine;

namespace Alsatix.Monocles {
    public static class GameObjectExtensions {
        /// <summary>
        /// The light layer is derived from newLayer here, while the other overload derives it from
        /// objectLayer, so lights can follow a different layer than the objects take.
        /// </summary>
        public static void SetLayer(this GameObject toSet, int newLayer, bool overrideNonDefaultLayer) {
            SetLayerInChildren(toSet, newLayer, overrideNonDefaultLayer);
            RestrictLightsToLayer(toSet, newLayer + 5);
        }

        public static void SetLayer(this GameObject toSet, int newLayer, int objectLayer, bool overrideNonDefaultLayer = true) {
            SetLayerInChildren(toSet, newLayer, overrideNonDefaultLayer);
            RestrictLightsToLayer(toSet, objectLayer + 5);
        }

        private static void SetLayerInChildren(GameObject parent, int newLayer, bool overrideNonDefaultLayer) {
            // With the override off, an object already on a layer other than Default and other
            // than newLayer is left alone, and the recursion stops there, so none of its
            // descendants change either.
            if (parent == null || (!overrideNonDefaultLayer && parent.layer != LayerConstants.DEFAULT_NUMBER && parent.layer != newLayer)) {
                return;
            }

            parent.layer = newLayer;

            var parentTransform = parent.transform;
            for (var i = 0; i < parentTransform.childCount; i++) {
                var child = parentTransform.GetChild(i).gameObject;
                SetLayerInChildren(child, newLayer, overrideNonDefaultLayer);
            }
        }

        private static void RestrictLightsToLayer(GameObject toRestrict, int lightLayer) {
            if (toRestrict == null) {
                return;
            }

            Light[] lights = toRestrict.GetComponentsInChildren<Light>();
            int mask = CalcLightMask(toRestrict, lightLayer);

            foreach (Light curLight in lights) {
                curLight.cullingMask = mask;
                curLight.gameObject.layer = lightLayer;
            }
        }

        /// <summary>
        /// Starts with all 32 bits set and clears the bit of each level wall layer except the one
        /// equal to layer. For example, if layer is the level 2 walls layer, the lights keep that
        /// wall layer and ignore the other four.
        /// </summary>
        public static int CalcLightMask(GameObject go, int layer) {
            int[] mapLayers = {LayerConstants.LEVEL_0_WALLS_NUMBER, LayerConstants.LEVEL_1_WALLS_NUMBER, LayerConstants.LEVEL_2_WALLS_NUMBER, LayerConstants.LEVEL_3_WALLS_NUMBER, LayerConstants.LEVEL_4_WALLS_NUMBER};
            long mask = 0xFFFFFFFF;

            foreach (int l in mapLayers) {
                if (layer == l) {
                    continue;
                }

                mask &= ~(1 << l);
            }

            return (int) mask;
        }
    }
}
