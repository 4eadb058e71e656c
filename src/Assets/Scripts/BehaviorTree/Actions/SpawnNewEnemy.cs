/*
 * Spawns EnemyPrefab through the enemy named by ParentName, optionally at a random offset and with
 * a spawn effect, and succeeds on its first tick.
 */
using UnityEngine;

namespace Alsatix.Monocles
{
	public class SpawnNewEnemy : Powers.Node
	{
		public string ParentName;
        public string EnemyPrefab;
        public string SpawnEffectPrefab;
        public bool UseOffset;
        public float OffsetMin;
        public float OffsetMax;

        public SpawnNewEnemy() { }

        public override Powers.Node Clone()
        {
            return new SpawnNewEnemy
            {
                ParentName = this.ParentName,
                EnemyPrefab = this.EnemyPrefab,
                SpawnEffectPrefab = this.SpawnEffectPrefab,
                UseOffset = this.UseOffset,
                OffsetMin = this.OffsetMin,
                OffsetMax = this.OffsetMax
            };
        }

        public override Powers.ReturnState Tick(Powers.Context c) 
        {
			if(this._finished) return this._finalState;

            var parent = c.Get<BehaviorTreeEnemy>(ParentName);

            Vector2 offset = Vector2.zero;
            if(UseOffset)
            {
                // A random direction scaled by a length in [OffsetMin, OffsetMax]; with 2 and 4
                // the offset is 2 to 4 units long, and zero when UseOffset is false.
                offset = (Random.insideUnitCircle.normalized) * Random.Range(OffsetMin, OffsetMax);
            }
            
            // The effect is only spawned when a prefab name is set, and it uses the same offset so
            // it appears where the new enemy is placed.
            if(SpawnEffectPrefab != null)
            {
                parent.CallSpawnEffect(SpawnEffectPrefab, offset.x, offset.y, 0f);
            }

            parent.SpawnEnemy(EnemyPrefab, offset);
                
            return this.SetFinalState(Powers.ReturnState.Success);
        }
    }
}
