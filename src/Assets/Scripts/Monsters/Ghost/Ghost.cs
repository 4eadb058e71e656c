/*
 * Enemy that chases its target and teleports to a random point around it at a fixed interval. The
 * teleport runs in three steps. TeleportIfNecessary enters Attacking, makes the ghost invincible,
 * disables its collider and plays "teleport-out". OnTeleport jumps to the new spot, plays
 * "teleport-in" and restores both. OnTeleportFinished resets the timer and goes back to Chasing or
 * Idle. Rotation is zeroed after every state update.
 */
using UnityEngine;

namespace Alsatix.Monocles
{
	public class Ghost : Enemy 
	{
		public float MinRange;
		public float MaxRange;

		private float _sinceLastTeleport;
		public float TimeBetweenTeleports;

		protected override void Start()
		{
			base.Start();
			// Starting the timer at a random point between 0 and TimeBetweenTeleports keeps ghosts
			// spawned together from all teleporting on the same frame.
			_sinceLastTeleport = UnityEngine.Random.Range (0f, TimeBetweenTeleports);
		}

	  void ResetRotation()
	  {
		_rigidbody.rotation = Quaternion.identity;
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
					TeleportIfNecessary();
					break;

				case ActorState.Knockback:
					HandleKnockback();
					break;

		    // Attacking is the teleport phase here. The ghost stays frozen until
		    // OnTeleportFinished changes the state.
		    case ActorState.Attacking:
					FreezeMovement();
					break;
			}

	    // This runs after every state branch, so physics can never leave the body rotated.
	    ResetRotation();
		}

		void TeleportIfNecessary()
		{
			_sinceLastTeleport += Time.deltaTime;
			// The timer is not reset here. Once the state leaves Chasing this method is no longer
			// reached, and OnTeleportFinished zeroes the timer.
			if (_sinceLastTeleport >= TimeBetweenTeleports)
			{
				CallStartTeleport();
			}
		}

		void CallStartTeleport()
		{
			CallSetState(ActorState.Attacking);

			Destroyable dest = GetComponent<Destroyable>();
			dest.Invincible = true;
			GetComponent<Collider>().enabled = false;

			CallChangeAnimation("teleport-out", false);
		}

		void OnTeleport(ActorAnimator anim)
		{
			if (_target != null)
			{
				Vector3 targetPos = CalculateTeleportPosition();
				CallJumpToPosition(targetPos);
			}

			CallChangeAnimation("teleport-in", false);

			Destroyable dest = GetComponent<Destroyable>();
			dest.Invincible = false;
			GetComponent<Collider>().enabled = true;
		}

		Vector3 CalculateTeleportPosition()
		{
			if (_target == null)
			{
				return transform.position;
			}

			// A random unit direction scaled to between MinRange and MaxRange. For example,
			// MinRange 3 and MaxRange 6 give a point 3 to 6 units from the target.
			Vector3 offset = Random.Range(MinRange, MaxRange) * (Vector3)Random.insideUnitCircle.normalized;
			Vector3 teleportPos = _target.transform.position + offset;

			// Make sure we didn't go through a wall to get there.
			Collider[] hit = Physics.OverlapSphere(teleportPos, 0.5f, 1 << (gameObject.layer + 5));
			int tries = 0;
			while (hit != null && hit.Length > 0)
			{
				// No free spot found around the target: stay where we are.
				if (++tries > 100)
				{
					return transform.position;
				}
				offset = Random.Range(MinRange, MaxRange) * (Vector3)Random.insideUnitCircle.normalized;
				teleportPos = _target.transform.position + offset;
				hit = Physics.OverlapSphere(teleportPos, 0.5f, 1 << (gameObject.layer + 5));
			}

			return teleportPos;
		}

		void OnTeleportFinished(ActorAnimator anim)
		{
			// Resetting here rather than when the teleport starts times the next teleport from the
			// end of this one.
			_sinceLastTeleport = 0f;

			if (_target != null)
			{
				CallSetState(ActorState.Chasing);
			}
			else
			{
				CallSetState(ActorState.Idle);
			}
		}

		protected void HandleMovement()
		{
			if (IsDead)
			{
				return;
			}

			LookForTarget();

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
				_state = ActorState.Idle;
				_direction = Vector3.zero;
				CallChangeAnimation("idle", false);
			}
		}

		void OnAnimationComplete(ActorAnimator anim)
		{

		}
	}
}
