/*
 * One-shot node that makes the enemy named by ParentName show its health bar, succeeding on its
 * first tick.
 */
using UnityEngine;

namespace Alsatix.Monocles
{
	public class ShowEnemyHealthBar : Powers.Node
	{
		public string ParentName;

        public ShowEnemyHealthBar() { }

        public override Powers.Node Clone()
        {
            return new ShowEnemyHealthBar
            {
                ParentName = this.ParentName
            };
        }

        public override Powers.ReturnState Tick(Powers.Context c) 
        {
			// Once finished, the call is not repeated on later ticks.
			if(this._finished) return this._finalState;

            var parent = c.Get<BehaviorTreeEnemy>(ParentName);
            parent.CallShowHealthBar();
                
            return this.SetFinalState(Powers.ReturnState.Success);
        }
    }
}
