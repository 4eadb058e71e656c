/*
 * Holds the enemy in place for IdleDuration seconds of accumulated "delta_time", then reports
 * Success; the Idle state and optional "idle" animation are applied only on the first tick.
 */
using UnityEngine;
using TinyJSON;

namespace Alsatix.Monocles
{
	public class IdleForDuration : Powers.Node
	{
		public bool ChangeAnimation;
		public float IdleDuration;
        /// <summary>
        /// Elapsed idle time; excluded from TinyJSON serialization, left out of Clone and zeroed in
        /// Reset, so each copy or rerun starts its own count.
        /// </summary>
        [Exclude] private float _sinceStart = 0f;

        public IdleForDuration() { }

        public override Powers.Node Clone()
        {
            return new IdleForDuration
            {
                IdleDuration = this.IdleDuration,
                ChangeAnimation = this.ChangeAnimation
            };
        }

        public override void Reset()
        {
            base.Reset();
            _sinceStart = 0f;
        }

        public override Powers.ReturnState Tick(Powers.Context c) 
        {
            if(this._finished) return this._finalState;

			var parent = c.Get<BehaviorTreeEnemy>("parent");

			if(this._currentState == Powers.ReturnState.Unvisited)
            {		
				if(parent.CurrentState != ActorState.Idle) parent.CallSetState(ActorState.Idle);
                if (ChangeAnimation) parent.CallChangeAnimation("idle", false);
            }

			parent.FreezeMovement();

            // Time is added before the check, so with IdleDuration 1.0 and delta 0.25 the fourth
            // tick reaches 1.0 and succeeds; zero or negative durations succeed on the first tick.
            _sinceStart += c.GetFloat("delta_time");

            if(_sinceStart >= IdleDuration)
            {
                return this.SetFinalState(Powers.ReturnState.Success);
            }

            return this.SetCurrentState(Powers.ReturnState.Running);
        }
    }
}
