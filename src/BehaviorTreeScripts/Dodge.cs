/*
 * Dashes the enemy named by ParentName sideways from a recorded hit for DashTime seconds, then
 * returns it to idle and succeeds. The first tick reads the HitData stored under
 * HitDataVariableName, picks the direction, removes that data, and sets the dash speed, state and
 * run animation. Each later tick moves the parent until the timer reaches DashTime.
 */
using System.Collections.Generic;
using Powers;
using UnityEngine;

namespace Alsatix.Monocles {
    /// <summary>
    /// <para>Serves as a dash node for behavior trees - it will do a short
    /// burst while attempting to dodge (ie. it will try to move perpendicular to the hit).
    /// The node will end in success once it has completed its burst.</para>
    /// </summary>
    public class Dodge : Node {

        public float DashSpeed;
        public float DashTime;
        public string HitDataVariableName;

        [TinyJSON.Exclude]
        private Vector3 _dashDirection;

        [TinyJSON.Exclude]
        private float _sinceDashStart;

        public string ParentName;

        public Dodge() {
        }

        public override Node Clone() {
            return new Dodge {
                ParentName = ParentName,
                HitDataVariableName = HitDataVariableName,
                DashSpeed = DashSpeed,
                DashTime = DashTime
            };
        }

        public override ReturnState Tick(Context c) {
            if (_finished) {
                return _finalState;
            }

            var parent = c.Get<BehaviorTreeEnemy>(ParentName);

            // The hit data must be in context on this first tick, since it is read once here and
            // then removed.
            if (_currentState == ReturnState.Unvisited) {
                SetDashDirection(c);
                ClearHitData(c);
                _sinceDashStart = 0f;
                parent.CallSetSpeed(DashSpeed);
                parent.CallSetState(ActorState.Dashing);
                parent.CallChangeAnimation("run", false);
            }

            // Checked before the increment, so a DashTime of 0 succeeds on the first tick without
            // moving.
            if (_sinceDashStart >= DashTime) {
                parent.CallSetSpeed(parent.Speed);
                parent.CallSetState(ActorState.Idle);
                parent.CallChangeAnimation("idle", false);

                return SetFinalState(ReturnState.Success);
            }

            _sinceDashStart += c.GetFloat("delta_time");
            parent.UpdatePosition(_dashDirection);

            return SetCurrentState(ReturnState.Running);
        }

        private void SetDashDirection(Context ctx) {
            var hit = ctx.Get<HitData>(HitDataVariableName);
            var parent = ctx.Get<BehaviorTreeEnemy>(ParentName);
            var diff = parent.transform.position - hit.Location;
            diff.Normalize();

            var unitZ = new Vector3(0f, 0f, 1f);

            var positiveOrNegative = UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1;
            // Crossing the away-from-hit vector with +Z gives a perpendicular in the XY plane:
            // diff (1,0,0) yields (0,-1,0), and the random sign picks either that or (0,1,0).
            _dashDirection = positiveOrNegative * Vector3.Cross(diff, unitZ);
        }

        private void ClearHitData(Context ctx) {
            ctx.Remove(HitDataVariableName);
        }
    }
}
