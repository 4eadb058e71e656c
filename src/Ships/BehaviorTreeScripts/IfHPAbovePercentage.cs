using Powers;
using UnityEngine;

using Exclude = TinyJSON.Exclude;

namespace Alsatix.Monocles {
    /// <summary>
    /// <para>Runs its child while the parent's HP percentage is at or above the given threshold,
    /// ending in whatever state the child ends in.</para>
    ///
    /// <para>Once the HP percentage falls below the threshold, the node fails (after letting
    /// the child finish if it must run).</para>
    /// </summary>
    public class IfHPAbovePercentage : DecoratorNode {
        [Exclude] private Destroyable _dest;

        [Exclude] private BehaviorTreeEnemy _parent;

        public string ParentName;
        public float Threshold;

        public override void Reset() {
            base.Reset();
            _parent = null;
            _dest = null;
        }

        public override Node Clone() {
            return new IfHPAbovePercentage {
                ParentName = ParentName,
                Threshold = Threshold,
                Child = Child.Clone()
            };
        }

        public override ReturnState Tick(Context c) {
            if (_finished) {
                return _finalState;
            }

            // The parent and its Destroyable are looked up once per run and cached. Reset clears
            // them, so the next run looks them up again.
            if (_currentState == ReturnState.Unvisited){
                _parent = c.Get<BehaviorTreeEnemy>(ParentName);
                _dest = _parent.GetComponent<Destroyable>();
            }

            // HP is checked on every tick, so a drop mid-run ends the node, and a value equal to
            // Threshold counts as above it. A child that must run is ticked to the end, then the
            // node fails whatever the child returned.
            if (_dest.GetHPPercentage() < Threshold) { //Below threshold
                if (MustRunChild()) {
                    var childState = Child.Tick(c);
                    if (childState != ReturnState.Running) { //Child finished
                        return SetFinalState(ReturnState.Failure);
                    } else { //Child hasn't finish being ticked
                        return SetCurrentState(ReturnState.Running);
                    }
                } else {
                    return SetFinalState(ReturnState.Failure);
                }
            } else { //Above threshold
                var childState = Child.Tick(c);
                if (childState != ReturnState.Running) {
                    // Above the threshold the node passes on the child's own result.
                    return SetFinalState(childState);
                } else {
                    return SetCurrentState(ReturnState.Running);
                }
            }
        }
    }
}
