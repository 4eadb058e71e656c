/*
 * Moves the enemy until both its straight-line and pathing distances to its target lie between
 * MinRange and MaxRange. It fails without a target, returns Running while moving, and idles,
 * freezes and succeeds once inside the band.
 */
using UnityEngine;

namespace Alsatix.Monocles
{
	public class MaintainRangeFromTarget : Powers.Node
	{
		public float MinRange;
        public float MaxRange;

        public MaintainRangeFromTarget() { }

        public override Powers.Node Clone()
        {
            return new MaintainRangeFromTarget
            {
                MinRange = this.MinRange,
                MaxRange = this.MaxRange
            };
        }

        public override Powers.ReturnState Tick(Powers.Context c) 
        {
            if(this._finished) return this._finalState;

			var parent = c.Get<BehaviorTreeEnemy>("parent");
			if(!parent.HasTarget()) return this.SetFinalState(Powers.ReturnState.Failure);

			var target = parent.GetTarget();

			Vector3 dir = target.transform.position - parent.transform.position;

			// Both distances are tested, so a target close in a straight line but far by path
			// satisfies neither band edge alone.
			float pathingDist = parent.GetPathingDistance();
			float actualDist = dir.magnitude;

			// If too close, move away
			if(actualDist < MinRange || pathingDist < MinRange)
			{
				// The too-close test runs first, so when either distance is below MinRange the
				// enemy backs off even if the other exceeds MaxRange.
				parent.MoveAwayFromTarget();
                return this.SetCurrentState(Powers.ReturnState.Running);
			}
			// If too far, move towards target
			else if(actualDist > MaxRange || pathingDist > MaxRange)
			{
				// Example: MinRange 3, MaxRange 6, straight distance 5 and pathing distance 8
				// lands here and moves the enemy closer.
				parent.MoveTowardsTarget();
                return this.SetCurrentState(Powers.ReturnState.Running);
			}

			// Otherwise, stop moving
			if(parent.CurrentState != ActorState.Idle) parent.CallSetState(ActorState.Idle);
			parent.FreezeMovement();
			return this.SetFinalState(Powers.ReturnState.Success);
        }
    }
}
