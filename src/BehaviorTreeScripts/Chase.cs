using Powers;
using UnityEngine;

namespace Alsatix.Monocles {
	/// <summary>
	/// <para>Serves as our most basic uh, chasing! It moves the parent towards the
	/// aggro target until it can no longer find the target or the parent dies.</para>
	/// </summary>
	public class Chase : Node {

		/// <summary>
		/// Clones carry no state, since Chase has no fields of its own.
		/// </summary>
		public override Node Clone() {
			return new Chase();
		}

		public override ReturnState Tick(Context c) {
			if (_finished) {
				return _finalState;
			}

			var parent = c.Get<Enemy>("parent");

			if (parent.IsDead || !parent.HasTarget()) {
				return SetFinalState(ReturnState.Failure);
			}

			// Switches state only when it differs, so ticks spent chasing do not call CallSetState
			// again.
			if (parent.CurrentState != ActorState.Chasing) {
				parent.CallSetState(ActorState.Chasing);
			}

			parent.MoveTowardsTarget();

			// Chase never succeeds. It keeps running until the parent dies or loses its target.
			return SetCurrentState(ReturnState.Running);
		}
	}
}
