/*
 * Enemy that idles until it finds a target, then chases it and dies when it overlaps any
 * destroyable tagged as a player. Knockback suspends the chase. UpdateForState dispatches on
 * _state to a small set of per-state helpers, and HandleMovement can itself drop the state back to
 * Idle.
 */
using UnityEngine;
using System.Collections.Generic;
using BetterTags;

namespace Alsatix.Monocles
{
	public class BombDemon : Enemy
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
					CheckForContact();
					break;

				case ActorState.Knockback:
					HandleKnockback();
					break;
			}
		}

		void CheckForContact()
		{
			List<Destroyable> overlapped = FindOverlappedDestroyables();
			foreach (Destroyable dest in overlapped)
			{
        if (dest.HasTag("player"))
        {
          Die();
        }
      }
		}

		protected void HandleMovement()
		{
			if (IsDead)
			{
				return;
			}

			if (_target != null)
			{
				_direction = DirectionTowardsTarget();

				// Transform our position.
				UpdatePosition(_direction, GetSpeed());

				// Rotate towards our target.
				UpdateFacing(_direction.x, _direction.y);
				UpdateAnimation(_direction);
			}
			else if (_state != ActorState.Idle)
			{
				// Losing the target drops straight back to Idle and plays the idle animation. The
				// Idle branch then freezes movement and keeps searching.
				_state = ActorState.Idle;
				_direction = Vector3.zero;
				CallChangeAnimation("idle", false);
			}
		}

		protected override void OnDeath ()
		{
			base.OnDeath ();
		}
	}
}
