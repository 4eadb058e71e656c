using Powers;
using TinyJSON;
using UnityEngine;

namespace Alsatix.Monocles {
    /// <summary>
    /// <para>Serves as a "check the time to see if something should end" node. We will 
    /// successfully end once the time exceeds the specified duration. While we will
    /// always tick the child once, this does not guarantee that the child will
    /// be run - if the duration has exceeded, we will end instantly.</para>
    /// </summary>
    public class RunForDuration : DecoratorNode {
        
        [Exclude] private float _sinceStart;

        /// <summary>
        /// <para>The duration that the composite node should tick its child for.</para>
        /// </summary>
        public float Duration;

        /// <summary>
        /// <para>If we should exit once the child has finished or not. If false, we will reset the child and 
        /// continue, else if this is true, we will end in whatever state the child ends in.</para>
        /// </summary>
        public bool ExitOnChildFinish;

        public override Node Clone() {
            return new RunForDuration {
                Child = Child.Clone(),
                Duration = Duration,
                ExitOnChildFinish = ExitOnChildFinish
            };
        }

        public override void Reset() {
            base.Reset();
            _sinceStart = 0f;
        }

        public override ReturnState Tick(Context c) {
            if (_finished) return _finalState;

            // Checked before ticking. With Duration of zero or less, the first tick succeeds
            // without ticking the child unless the child must run.
            if (_sinceStart >= Duration) {
                if (MustRunChild()) {
                    var childState = Child.Tick(c);

                    if (childState != ReturnState.Running) {
                        if (ExitOnChildFinish) {
                            return SetFinalState(childState);
                        } else {
                            // When not exiting on finish, a finished child is reset so it can
                            // start over on the next tick.
                            Child.Reset();
                        }
                    }

                    return SetCurrentState(childState);
                }

                return SetFinalState(ReturnState.Success);
            }

            // continue regular execution
            var result = Child.Tick(c);
            if (result != ReturnState.Running) {
                if (ExitOnChildFinish) {
                    return SetFinalState(result);
                } else {
                    Child.Reset();
                }
            }

            // Time is added after the child's tick, so the tick that crosses Duration still ticks
            // the child. The node ends on the following tick.
            _sinceStart += c.GetFloat("delta_time");
            return SetCurrentState(ReturnState.Running);
        }
    }
}
