/*
 * Plays AnimationName on the enemy named by ParentName and, once TriggerEvent has been received,
 * ticks its child on every later tick, ignoring the child's result. Only AnimationFinishedEvent
 * ends the node, always in success; Tick by itself never finishes it.
 */
using Powers;

using Exclude = TinyJSON.Exclude;

namespace Alsatix.Monocles {

    public class PlayAnimationWithTrigger : DecoratorNode {
        [Exclude] private bool _eventTriggered;

        public string AnimationFinishedEvent;
        public string AnimationName;
        public string ParentName;
        public string TriggerEvent;

        public override void Reset() {
            base.Reset();
            _eventTriggered = false;
        }

        public override Node Clone() {
            return new PlayAnimationWithTrigger {
                ParentName = ParentName,
                AnimationName = AnimationName,
                TriggerEvent = TriggerEvent,
                AnimationFinishedEvent = AnimationFinishedEvent,
                Child = Child.Clone()
            };
        }

        public override void ProcessEvent(string evt, Context ctx) {
            // Events that arrive before the animation starts or after the node ends are ignored,
            // so a stale trigger does not carry over; Reset clears the flag for reuse.
            if (IsRunning() == false) return;

            if (evt.Equals(TriggerEvent)) {
                _eventTriggered = true;
            } else if (evt.Equals(AnimationFinishedEvent)) {
                Finalize(ctx);
            }
        }

        private void Finalize(Context ctx) {
            SetFinalState(ReturnState.Success);
        }

        public override ReturnState Tick(Context c) {
            if (_finished) {
                return _finalState;
            }

            if (_currentState != ReturnState.Running) {

                var parent = c.Get<BehaviorTreeEnemy>(ParentName);
                // The start tick only starts the animation; the child is first ticked on a later
                // tick.
                parent.CallChangeAnimation(AnimationName, true);

                //Start Animation
                return SetCurrentState(ReturnState.Running);
            } else {
                // trigger fires when event indicates
                if (_eventTriggered) {
                    Child.Tick(c);
                }

                return SetCurrentState(ReturnState.Running);
            }
        }

    }
}
