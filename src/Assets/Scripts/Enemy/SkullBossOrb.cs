/*
 * Drives a homing orb that ignores its state machine. Every frame it looks for a target, flies
 * straight at it and checks for overlapping players. SetTarget assigns a player and puts the orb
 * in Chasing. Touching a Destroyable tagged player deals double MeleeDamage with KnockbackDistance
 * and then calls Die.
 */
using BetterTags;
using Auditory;
using Alsatix.Networking;
using System.Collections.Generic;
using UnityEngine;
using Alsatix;
using System;

namespace Alsatix.Monocles
{
    public class SkullBossOrb : Enemy
    {
        public void SetTarget(Player p)
        {
            _target = p;
            CallSetState(ActorState.Chasing);
        }

        protected override void Start() 
        {
            base.Start();
        }

        protected override void UpdateForState()
        {
            HandleMovement();
            CheckForContact();
        }

        protected void HandleMovement()
        {
            // A dead orb stops moving here, although CheckForContact still runs after this
            // returns.
            if (IsDead)
                return;
            LookForTarget();
            if (_target != null)
            {
                _direction = (_target.transform.position - this.transform.position);
                _direction.Normalize();
                UpdatePosition(_direction, GetSpeed());
                UpdateFacing(_direction.x, _direction.y);
                UpdateAnimation(_direction);
            }
            else if (_state != ActorState.Idle)
            {
                _direction = Vector3.zero;
                // State is assigned directly here rather than through CallSetState.
                _state = ActorState.Idle;
                CallChangeAnimation("idle", false);
            }
        }

        private void CheckForContact()
        {
            List<Destroyable> ds = FindOverlappedDestroyables();
            foreach (Destroyable d in ds)
            {
                if (d.HasTag("player"))
                {
                    d.TakeMeleeHit(this, MeleeDamage * 2, KnockbackDistance);
                    Die();
                }
            }
        }
    }
}
