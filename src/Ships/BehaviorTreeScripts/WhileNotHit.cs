using Powers;
using TinyJSON;

namespace Alsatix.Monocles {
	/// <summary>
	/// A repeating node (much like the RunForDuration node) that will exit once the parent is
	/// hit as indicated by a collision hit event. If the child must run to do its teardown, it
	/// will keep running the child until the child finishes and end in the child's state.
	/// </summary>
	public class WhileNotHit : DecoratorNode {
		[Exclude] private bool _shouldFinish;

		public string HitDataVariableName;
		public string HitEventName;

		public override void Reset() {
			base.Reset();
			_shouldFinish = false;
		}

		/// <summary>
		/// The hit event only sets a flag, and the node reacts on its next tick.
		/// </summary>
		public override void ProcessEvent(string evt, Context ctx) {
			if (!IsRunning()) return;
			base.ProcessEvent(evt, ctx);

			if (evt.Equals(HitEventName)) {
				_shouldFinish = true;
			}
		}

		public override Node Clone() {
			return new WhileNotHit {
				Child = Child.Clone(),
				HitEventName = HitEventName,
				HitDataVariableName = HitDataVariableName
			};
		}

		public override ReturnState Tick(Context c) {
			if (_finished) {
				return _finalState;
			}

			// After a hit, a child that must run is ticked until it finishes, and the node ends in
			// the child's state. Otherwise the node succeeds at once.
			if (_shouldFinish) {
				if (MustRunChild()) {
					var state = Child.Tick(c);
					if (state == ReturnState.Running) {
						return SetCurrentState(state);
					}
					return SetFinalState(state);
				}
				return SetFinalState(ReturnState.Success);
			}

			// Before a hit the child repeats, being reset whenever it finishes.
			var childState = Child.Tick(c);
			if (childState != ReturnState.Running) {
				Child.Reset();
			}

			return SetCurrentState(ReturnState.Running);
		}
	}
}
