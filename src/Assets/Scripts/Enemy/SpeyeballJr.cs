/*
 * Drives a minimal chasing enemy with no attack of its own. Idle stands still and looks for a
 * target, Chasing looks again and walks toward it, and Knockback calls HandleKnockback. Losing the
 * target while chasing sets _state to Idle directly and plays idle.
 */
using Auditory;
using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class SpeyeballJr : Enemy
    {
        protected override void Start()
        {
            base.Start();
        }

        protected override void UpdateForState()
        {
            switch (_state)
            {
                case ActorState.Idle:
                    FreezeMovement();
                    LookForTarget();
                    break;
                case ActorState.Chasing:
                    LookForTarget();
                    HandleMovement();
                    break;
                case ActorState.Knockback:
                    HandleKnockback();
                    break;
            }
        }

        protected void HandleMovement()
        {
            // A dead junior stops moving here.
            if (IsDead)
                return;
            if (_target != null)
            {
                _direction = DirectionTowardsTarget();
                UpdatePosition(_direction, GetSpeed());
                UpdateFacing(_direction.x, _direction.y);
                UpdateAnimation(_direction);
            } 
            else if (_state != ActorState.Idle)
            {
                _state = ActorState.Idle;
                CallChangeAnimation("idle", false);
            }
        }
    }
}
