/*
 * Starts AnimationName on the enemy found under ParentName on the first tick, then either succeeds
 * at once or stays Running until ProcessEvent receives FinishEvent.
 */
using UnityEngine;

namespace Alsatix.Monocles
{
	public class PlayAnimation : Powers.Node
	{
		public string ParentName;
		public string AnimationName;
        public string FinishEvent;
        /// <summary>
        /// When false, the node succeeds on the same tick it starts the animation and FinishEvent
        /// is not needed.
        /// </summary>
        public bool WaitForCompletion = true;

        public PlayAnimation() { }

        public override void ProcessEvent(string evt, Powers.Context ctx)
        {
            base.ProcessEvent(evt, ctx);

            // Events arriving before the first tick or after the node has finished are ignored.
            if (this._finished || this._currentState != Powers.ReturnState.Running) return;

            if (evt.Equals(FinishEvent)) this.SetFinalState(Powers.ReturnState.Success);
        }

        public override Powers.Node Clone()
        {
            return new PlayAnimation
            {
                ParentName = this.ParentName,
                AnimationName = this.AnimationName,
                FinishEvent = this.FinishEvent,
                WaitForCompletion = this.WaitForCompletion
            };
        }

		public override Powers.ReturnState Tick(Powers.Context c) 
        {
			if(this._finished) return this._finalState;

			// Only the Unvisited first tick starts the animation; later Running ticks just keep
			// waiting.
			if(this._currentState == Powers.ReturnState.Unvisited)
            {
                var parent = c.Get<BehaviorTreeEnemy>(ParentName);
                parent.CallChangeAnimation(AnimationName, false);
            }
		
			if (!WaitForCompletion) return this.SetFinalState(Powers.ReturnState.Success);

			return this.SetCurrentState(Powers.ReturnState.Running);
        }
    }
}
