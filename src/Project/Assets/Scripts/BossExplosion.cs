/*
 * Produces a burst of randomly placed explosions around this object for TotalExplosionTime
 * seconds, then destroys itself. Elapsed time builds up each frame. One explosion spawns per full
 * DelayBetweenExplosions, using the large or small prefab with even odds, at a random point within
 * ExplosionRadius.
 */
using UnityEngine;

namespace Alsatix.Monocles {
    public class BossExplosion : MonoBehaviour
    {
        private float _sinceLastExplosion;
        private float _sinceStart;
        public float DelayBetweenExplosions;

        public float ExplosionRadius;
        public GameObject LargeExplosionPrefab;
        public GameObject SmallExplosionPrefab;

        public float TotalExplosionTime;

        private void Update()
        {
            if (_sinceStart > TotalExplosionTime)
            {
                Destroy(gameObject);
                return;
            }

            _sinceStart += Time.deltaTime;
            _sinceLastExplosion += Time.deltaTime;

            // The loop catches up after long frames. With a delay of 0.1 and a 0.25 frame, two
            // explosions spawn and 0.05 carries over.
            while (_sinceLastExplosion >= DelayBetweenExplosions)
            {
                _sinceLastExplosion -= DelayBetweenExplosions;
                // The integer Range excludes its upper bound, so the result is 0 or 1.
                bool large = Random.Range(0, 2) == 1;

                Vector3 pos = GetRandomPosition();

                GameObject explosion = Instantiate(large ? LargeExplosionPrefab : SmallExplosionPrefab, pos, Quaternion.identity);
                // Explosions take this object's layer, which keeps them visible to a camera that
                // culls by the layer of the current floor.
                explosion.layer = gameObject.layer;
            }
        }

        private Vector3 GetRandomPosition()
        {
            return transform.position + (Vector3) Random.insideUnitCircle * ExplosionRadius;
        }
    }
}
