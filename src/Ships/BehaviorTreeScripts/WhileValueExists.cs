using Powers;

namespace Alsatix.Monocles {
    /// <summary>
    /// Serves as a conditional for the existence of a specific value in context. This node will
    /// succeed once the specified key is removed.
    /// </summary>
    public class WhileValueExists : DecoratorNode {
        /// <summary>
        /// The key in context to check.
        /// </summary>
        public string ToCheck;

        public override Node Clone() {
            return new WhileValueExists {
                ToCheck = ToCheck,
                Child = Child.Clone()
            };
        }

        public override ReturnState Tick(Context c) {
            if (_finished) return _finalState;

            // While the key is present the child repeats. A finished child is reset and the node
            // keeps running.
            if (c.ContainsKey(ToCheck)) {
                var childResult = Child.Tick(c);

                if (childResult != ReturnState.Running) {
                    ResetChild();
                }
                return SetCurrentState(ReturnState.Running);
            }

            // Once the key is gone, a child that must run is finished first. The node then
            // succeeds whatever the child returned.
            if (MustRunChild()) {
                var childResult = Child.Tick(c);

                if (childResult == ReturnState.Running) {
                    return SetCurrentState(childResult);
                } else {
                    return SetFinalState(ReturnState.Success);
                }
            } else {
                ResetChild();
                return SetFinalState(ReturnState.Success);
            }
        }

        public override string GetDebugString() {
            return $"{GetType().Name}:\n({ToCheck})";
        }
    }
}
