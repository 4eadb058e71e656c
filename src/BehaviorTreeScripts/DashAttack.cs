/*
 * Dashes the enemy named by ParentName in a straight line toward its aggro target for up to
 * AttackTime seconds, then restores its speed, freezes it and ends in success. Tick starts the
 * dash on its first visit and advances a timer on later ticks. ProcessEvent can end the dash early
 * when the animation-finished event arrives, or apply melee damage and end it when the hit event
 * arrives. The direction is fixed at the start and is not re-aimed while running.
 */
using Powers;
using System;
using TinyJSON;
using UnityEngine;
using Exclude = TinyJSON.Exclude;

namespace Alsatix.Monocles
{
    /// <summary>
    /// <para>Serves as a dashing attack. It moves the parent towards its aggro target at the
    /// provided speed for the provided time while playing the attack animation, optionally
    /// showing a dash effect.</para>
    /// 
    /// <para>The node ends in success once the attack time has passed, the attack animation
    /// has finished, or the parent has hit an actor, in which case the hit actor takes the
    /// attack damage.</para>
    /// </summary>
    public class DashAttack : Node
    {

        public float AttackTime;
        public float AttackSpeed;
        public string AttackAnim;
        public string AttackFinishedEvent;
        public int AttackDamage;
        public string OnHitEvent;
        public float AttackKnockback;
        /// <summary>
        /// Seconds of movement so far, summed from the context's delta_time; runtime state kept out
        /// of TinyJSON data and zeroed by Reset.
        /// </summary>
        [Exclude]
        private float _sinceAttackStart;
        /// <summary>
        /// Unit vector chosen on the first tick; every later tick moves along this same vector.
        /// </summary>
        [Exclude]
        private Vector3 _direction;
        public string ParentName;
        public bool IdleOnFinish;
        public bool ShowDashEffect;
        public string DashEffectPrefab;
        public float DashEffectXOffset;
        public float DashEffectYOffset;

        public DashAttack()
        {
        }

        public override void Reset()
        {
            base.Reset();
            _direction = Vector3.zero;
            _sinceAttackStart = 0f;
        }

        public override Node Clone()
        {
            return new DashAttack()
            {
                ParentName = ParentName,
                AttackSpeed = AttackSpeed,
                AttackTime = AttackTime,
                AttackAnim = AttackAnim,
                AttackFinishedEvent = AttackFinishedEvent,
                AttackDamage = AttackDamage,
                AttackKnockback = AttackKnockback,
                OnHitEvent = OnHitEvent,
                IdleOnFinish = IdleOnFinish,
                ShowDashEffect = ShowDashEffect,
                DashEffectPrefab = DashEffectPrefab,
                DashEffectXOffset = DashEffectXOffset,
                DashEffectYOffset = DashEffectYOffset
            };
        }

        public override void ProcessEvent(string evt, Context ctx)
        {
            // Events are ignored before the dash starts and after it ends, so a late hit cannot
            // deal damage or finalize a second time.
            if (_finished || _currentState != ReturnState.Running)
                return;

            if (evt.Equals(AttackFinishedEvent))
            {
                Finalize(ctx);
            }
            else if (evt.Equals(OnHitEvent))
            {
                ProcessHit(ctx);
                Finalize(ctx);
            }
        }

        private void ProcessHit(Context ctx)
        {
            var parent = ctx.Get<BehaviorTreeEnemy>(ParentName);
            var hit = ctx.Get<Actor>("collision_hit_actor");

            if (hit != null)
            {
                var destroyable = hit.GetComponent<Destroyable>();
                // Damage grows with the parent's loop count: with AttackDamage 10 and GetLoopCount
                // 2 the hit deals (1 + 2) * 10 = 30. Removing the key keeps the same collision
                // from being applied again on a later hit event.
                destroyable.TakeMeleeHit(parent, (1 + parent.GetLoopCount()) * AttackDamage, AttackKnockback);
                ctx.Remove("collision_hit_actor");
            }
        }

        private void Finalize(Context ctx)
        {
            var parent = ctx.Get<BehaviorTreeEnemy>(ParentName);

            if (IdleOnFinish)
            {
                parent.CallChangeAnimation("idle", false);
                parent.CallSetState(ActorState.Idle);
            }

            // Runs whether or not IdleOnFinish is set: movement stops and speed goes back from
            // AttackSpeed to the parent's own Speed.
            parent.FreezeMovement();
            parent.CallSetSpeed(parent.Speed);
            SetFinalState(ReturnState.Success);
        }

        public override ReturnState Tick(Context c)
        {
            if (_finished)
            {
                return _finalState;
            }

            var parent = c.Get<BehaviorTreeEnemy>(ParentName);

            // Checked before the timer advances: with AttackTime 0.5 and delta_time 0.2, the
            // totals reach 0.2, 0.4 and 0.6 over three moving ticks, and the tick after that
            // finalizes. With AttackTime 0 the very first tick finalizes before any setup.
            if (_sinceAttackStart >= AttackTime)
            {
                Finalize(c);
                return _finalState;
            }

            if (_currentState != ReturnState.Running)
            {
                if (!parent.HasTarget())
                {
                    return SetFinalState(ReturnState.Failure);
                }

                parent.CallSetState(ActorState.Attacking);
                parent.CallSetSpeed(AttackSpeed);

                var target = parent.GetTarget();

                var parentCollider = parent.GetComponent<Collider>();
                var colliderHeight = parentCollider.bounds.extents.y;
                var shotOrigin = parent.transform.position;
                // Aims from the collider's vertical center rather than the transform origin,
                // because extents.y is half the collider height.
                shotOrigin.y += colliderHeight;

                _direction = target.transform.position - shotOrigin;
                _direction.Normalize();

                parent.CallChangeAnimation(AttackAnim, false);
                if (ShowDashEffect)
                {
                    parent.CallSpawnEffect(DashEffectPrefab, DashEffectXOffset,
                                            DashEffectYOffset, 0f);
                }

                // The start tick neither moves the parent nor advances the timer.
                return SetCurrentState(ReturnState.Running);
            }
            else
            {
                _sinceAttackStart += c.GetFloat("delta_time");
                parent.UpdatePosition(_direction);

                return SetCurrentState(ReturnState.Running);
            }
        }
    }
}
