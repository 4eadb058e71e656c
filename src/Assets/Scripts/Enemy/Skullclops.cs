/*
 * Drives an enemy whose attack is a dash in three animation phases. In Chasing it walks toward the
 * target; once _sinceLastAttack reaches AttackTime and a path exists, it enters Attacking and
 * plays attack-windup. When the windup completes, OnAnimationComplete aims at the target and
 * starts the attack animation. HandleAttack then dashes at AttackSpeed and checks for melee hits
 * until AttackDuration passes, then plays attack-winddown; when that completes, the enemy returns
 * to Chasing or Idle. DashEffect is visible only in Attacking.
 */
using Auditory;
using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class Skullclops : Enemy
    {
        public float AttackDuration;
        public ActorTrailEffect DashEffect;

        protected override void OnStateChange(int stateVal)
        {
            base.OnStateChange(stateVal);
            ActorState state = (ActorState)stateVal;
            switch (state)
            {
                case ActorState.Attacking:
                    DashEffect.SetVisible(true);
                    break;
                default:
                    DashEffect.SetVisible(false);
                    break;
            }
        }

        protected override void OnContact(Player player)
        {
            base.OnContact(player);
            // Contact during a dash ends the dash at once: the animation goes to idle and the
            // direction is cleared, so the winddown phase is skipped.
            if (_state == ActorState.Attacking)
            {
                CallChangeAnimation("idle", false);
                _state = ActorState.Idle;
                _direction = Vector3.zero;
            }
            // Knockback applies on every contact, attacking or not, using the player's position as
            // origin and a strength of 20.
            Knockback(player.transform.position, 20f);
        }

        public void CallSetCollisionState(bool isEnabled)
        {
            // Only a networked instance responsible for this object broadcasts the change; in
            // every other case the collider is set directly.
            if(NetworkManager.IsNetworkedGame && NetworkManager.ResponsibleForObject(NetworkObj))
            {
                Rpc("SetCollisionState", SendOptions.All, new object[] { isEnabled });
            }
            else
            {
                SetCollisionState(isEnabled);
            }
        }

        [ServerRpc]
        public void SetCollisionState(bool isEnabled)
        {
            GetComponent<Collider>().enabled = isEnabled;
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
                case ActorState.Attacking:
                    HandleAttack();
                    break;
            }
        }

        protected void HandleMovement()
        {
            LookForTarget();
            if(_target != null)
            {
                _direction = DirectionTowardsTarget();
                UpdatePosition(_direction, GetSpeed());
                UpdateFacing(_direction.x, _direction.y);
                UpdateAnimation(_direction);

                // The timer advances only while chasing with a target, and it is cleared when the
                // winddown animation completes.
                _sinceLastAttack += Time.deltaTime;
                if(_sinceLastAttack >= AttackTime && HasPathToTarget())
                {
                    CallStartSkullclopsAttack();
                }
            }
            else if(_state != ActorState.Idle)
            {
                CallChangeAnimation("idle", false);
                _state = ActorState.Idle;
                _direction = Vector3.zero;
            }
        }

        private void CallStartSkullclopsAttack()
        {
            if(NetworkManager.IsNetworkedGame)
            {
                Rpc("StartSkullclopsAttack", SendOptions.All);
            }
            else
            {
                StartSkullclopsAttack();
            }
        }

        [ServerRpc]
        private void StartSkullclopsAttack()
        {
            CallSetState(ActorState.Attacking);
            CallChangeAnimation("attack-windup", false);
        }

        private void UpdateAttack(ActorAnimator anim)
        {
            // In case the player goes out of LoS mid-attack
            if (_target == null)
            {
                CallChangeAnimation("idle", false);
                CallSetState(ActorState.Idle);
                _direction = Vector3.zero;
            }

            // The switch still runs after the no-target reset above; the windup case then breaks
            // without aiming, and the winddown case picks Idle.
            string name = anim.GetActiveAnimationName();
            switch (name)
            {
                case "attack-windup":
                    if (_target == null)
                        break;
                    // Aim is taken once at the end of the windup and the dash timer restarts, so
                    // the dash does not follow the target afterwards.
                    _direction = (_target.transform.position - this.transform.position);
                    _direction.Normalize();
                    _sinceAttackStarted = 0f;
                    CallChangeAnimation("attack", false);
                    break;
                case "attack-winddown":
                    _sinceLastAttack = 0f;
                    if (_target == null)
                    {
                        CallSetState(ActorState.Idle);
                    }
                    else
                    {
                        CallSetState(ActorState.Chasing);
                    }
                    break;
            }
        }

        private void OnAnimationComplete(ActorAnimator animator) 
        {
            // Only the instance responsible for this object advances the attack phases; any other
            // instance returns here.
            if (!NetworkManager.ResponsibleForObject(NetworkObj))
                return;
            switch (_state)
            {
                case ActorState.Attacking:
                    UpdateAttack(animator);
                    break;
            }
        }
        
        private void HandleAttack() 
        {
            ActorAnimator anim = GetComponent<ActorAnimator>();
            // Nothing happens during windup or winddown; movement and hit checks run only while
            // the attack animation is active.
            if (anim.GetActiveAnimationName() != "attack")
                return;
            // Once the timer has passed AttackDuration, later frames return here, so
            // attack-winddown is requested once per dash.
            if (_sinceAttackStarted > AttackDuration)
                return;

            _sinceAttackStarted += Time.deltaTime;
            // Example: with AttackDuration 0.5 and 0.25 s frames, the enemy moves at 0.25 and
            // again at 0.5 (not greater); the third frame reaches 0.75 and starts the winddown.
            if (_sinceAttackStarted > AttackDuration)
            {
                CallChangeAnimation("attack-winddown", false);
            }
            else
            {
                UpdatePosition(_direction, AttackSpeed);
                CheckForMeleePlayerHit();
            }
        }
    }
}
