/*
 * One-shot node that tells the enemy named by ParentName to play its music and succeeds on its
 * first tick.
 */
using UnityEngine;

namespace Alsatix.Monocles
{
	public class PlayEnemyMusic : Powers.Node
	{
		public string ParentName;

        public PlayEnemyMusic() { }

        public override Powers.Node Clone()
        {
            return new PlayEnemyMusic
            {
                ParentName = this.ParentName
            };
        }

        public override Powers.ReturnState Tick(Powers.Context c) 
        {
			// After the first tick the stored final state is returned, so the music call is not
			// repeated.
			if(this._finished) return this._finalState;

            var parent = c.Get<BehaviorTreeEnemy>(ParentName);
            parent.CallPlayMusic();
                
            return this.SetFinalState(Powers.ReturnState.Success);
        }
    }
}
