using Powers;

namespace Alsatix.Monocles {
	/// <summary>
	/// This node serves as a repeater that will only run while the given thing is alive. If
	/// the thing dies, this node will fail.
	/// </summary>
	public class WhileAlive : DecoratorNode {

		// name of parent that we should check aliveness of
		public string ParentName;

		public override Node Clone() {
			return new WhileAlive {
				ParentName = ParentName,
				Child = Child.Clone()
			};
		}

		public override ReturnState Tick(Context c) {
			if (_finished) {
				return _finalState;
			}

			var parent = c.Get<BehaviorTreeEnemy>(ParentName);
			// Death is the only way this node ends. It is checked before every tick of the child.
			if (parent.IsDead) {
				return SetFinalState(ReturnState.Failure);
			}

			var state = Child.Tick(c);
			if (state != ReturnState.Running) {
				// A finished child is reset so it starts fresh on the next tick.
				Child.Reset();
			}

			return SetCurrentState(ReturnState.Running);
		}
	}
}
