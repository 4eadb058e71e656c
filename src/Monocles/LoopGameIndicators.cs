/*
 * Places one seal per completed loop in a row inside the collider's bounds, as children of this
 * object on its layer.
 */
using System.Linq;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class LoopGameIndicators : MonoBehaviour
    {
        public GameObject SealPrefab;
        public BoxCollider Collider;

        // Use this for initialization
        void Start()
        {
            int sealCount = GetSealCount();
            PlaceSeals(sealCount);
        }

        private int GetSealCount()
        {
            return PersistentGameInfo.Instance.LoopCount;
        }

        private void PlaceSeals(int count)
        {
            float rowLength = Collider.bounds.max.x - Collider.bounds.min.x - 1;
            float startingX = Collider.bounds.min.x + .5f - transform.position.x;
            
            // Spacing is capped at 1.1. A 5-wide collider gives rowLength 4, so 2 seals sit 1.1
            // apart and 8 seals sit 0.5 apart. With a count of 0 the loop below never runs.
            float xSize = Mathf.Min(1.1f, rowLength / count);
            

            for (int i = 0; i < count; ++i)
            {
                float xPos = startingX + xSize * i;
                var pos = new Vector3(xPos, 0f, 0f);
                var seal = Instantiate(SealPrefab);
                seal.transform.parent = transform;
                seal.transform.localPosition = pos;
                seal.layer = gameObject.layer;
            }
        }
    }
}
