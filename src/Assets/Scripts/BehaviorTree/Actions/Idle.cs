/*
 * Keeps the "parent" Enemy idle, frozen and searching for a target, returning Running each tick
 * until the enemy has a target, then reporting Success.
 */
using UnityEngine;

namespace Alsatix.Monocles
{
	public class Idle : Powers.Node
	{
		public Idle() {}

		public override Powers.Node Clone()
		{
			 return new Idle();
		}

		public override Powers.ReturnState Tick(Powers.Context c) 
		{
			if(this._finished) return this._finalState;
			var parent = c.Get<Enemy>("parent");

			if(parent.HasTarget()) return this.SetFinalState(Powers.ReturnState.Success);

			// The state is only reset when it differs, so ticking every frame does not keep
			// re-entering Idle.
			if(parent.CurrentState != ActorState.Idle) parent.CallSetState(ActorState.Idle);
			parent.FreezeMovement();
			parent.LookForTarget(); // makes the enemy look for a target if it doesnt have one

			return this.SetCurrentState(Powers.ReturnState.Running);
		}
	}
}
