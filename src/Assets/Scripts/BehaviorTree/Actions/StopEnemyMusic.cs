/*
 * One-shot node that makes the enemy named by ParentName end its music and succeeds on its first
 * tick.
 */
using UnityEngine;

namespace Alsatix.Monocles
{
	public class StopEnemyMusic : Powers.Node
	{
		public string ParentName;

        public StopEnemyMusic() { }

        public override Powers.Node Clone()
        {
            return new StopEnemyMusic
            {
                ParentName = this.ParentName
            };
        }

        public override Powers.ReturnState Tick(Powers.Context c) 
        {
			// Later ticks return the stored final state, so music is stopped only once.
			if(this._finished) return this._finalState;

            var parent = c.Get<BehaviorTreeEnemy>(ParentName);
            parent.CallEndMusic();
                
            return this.SetFinalState(Powers.ReturnState.Success);
        }
    }
}
