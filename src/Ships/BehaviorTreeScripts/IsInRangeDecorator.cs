using Powers;

namespace Alsatix.Monocles {
    /// <summary>
    /// Serves as a conditional for being within a specified distance of a target. The child
    /// will be run if the parent is within the given distance of its aggro target. If it
    /// does not have an aggro target or is out of range, the node will fail.
    /// </summary>
    public class IsInRange : DecoratorNode {
        /// <summary>
        /// The name of the creature from which distance should be calculated.
        /// </summary>
        public string ParentName;
        /// <summary>
        /// The range that should checked.
        /// </summary>
        public float Range;

        public override Node Clone() {
            return new IsInRange {
                ParentName = ParentName,
                Range = Range,
                Child = Child.Clone()
            };
        }

        public override ReturnState Tick(Context c) {
            if (_finished) return _finalState;


            // Target and range are checked only on the first tick. Once the child is running, the
            // node follows it even if the target leaves range or is lost.
            if (_currentState == ReturnState.Unvisited) {

                var parent = c.Get<BehaviorTreeEnemy>(ParentName);

                if (!parent.HasTarget())
                    return SetFinalState(ReturnState.Failure);

                var target = parent.GetTarget();
                var diff = target.transform.position - parent.transform.position;
                // Distance is the full 3D magnitude, so any z difference counts.
                var distance = diff.magnitude;

                // MustRunChild overrides the range check. A distance equal to Range counts as in
                // range.
                if (MustRunChild() || distance <= Range) {
                    var childResult = Child.Tick(c);
                    switch (childResult) {
                        case ReturnState.Success:
                        case ReturnState.Failure:
                            return SetFinalState(childResult);

                        // Any other child state counts as still running.
                        default:
                            return SetCurrentState(ReturnState.Running);
                    }
                } else {
                    return SetFinalState(ReturnState.Failure);
                }
            } else {

                var childResult = Child.Tick(c);

                switch (childResult) {
                    case ReturnState.Success:
                    case ReturnState.Failure:
                        return SetFinalState(childResult);

                    default:
                        return SetCurrentState(ReturnState.Running);
                }
            }

        }
    }
}
