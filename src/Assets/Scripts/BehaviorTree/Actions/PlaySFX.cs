/*
 * One-shot node that plays the Sound clip through the enemy named by ParentName and succeeds on
 * its first tick.
 */
using UnityEngine;

namespace Alsatix.Monocles
{
	public class PlaySFX : Powers.Node
	{
		public string ParentName;
		public string Sound;
        public PlaySFX() { }

        public override Powers.Node Clone()
        {
            return new PlaySFX
            {
                ParentName = this.ParentName,
                Sound = this.Sound
            };
        }

        public override Powers.ReturnState Tick(Powers.Context c) 
        {
			// Later ticks return the stored final state without replaying the sound.
			if(this._finished) return this._finalState;

            var parent = c.Get<BehaviorTreeEnemy>(ParentName);

            parent.CallPlaySound(Sound);
                
            return this.SetFinalState(Powers.ReturnState.Success);
        }
    }
}
