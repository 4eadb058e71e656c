using UnityEngine;
using Powers;
using Alsatix.Monocles;
using Mapgen.Common;
using Node = Powers.Node;

namespace Alsatix.Monocles { 
	/// <summary>
	/// <para>Serves as an action to "fire a beam". The beam that should be fired is indexed
	/// under its BeamName in context. The SweepAngle indicates how big of an arc it should
	/// move in - ie. 60 degrees would indicate a 30 degree arc either side of targeting
	/// the aggro'ed enemy. The duration indicates how long the beam should be active for
	/// during its move from the startAngle to the endAngle.</para>
	/// </summary>
	public class FireBeam : Node {
		public string BeamName;
		public float Duration;
		public string ParentName;
		public float SweepAngle;

		public override Node Clone() {
			return new FireBeam {
				ParentName = ParentName,
				BeamName = BeamName,
				Duration = Duration,
				SweepAngle = SweepAngle
			};
		}

		public override ReturnState Tick(Context c) {
			if (_finished) {
				return _finalState;
			}

			var beam = c.Get<Beam>(BeamName);
			if (_currentState == ReturnState.Unvisited) {
				var startAngle = FindStartAngle(c);
				// Centers the sweep on the start angle. With the target at 90 and SweepAngle 60,
				// the beam sweeps from 60 to 120.
				startAngle -= SweepAngle / 2;
				beam.CallFireBeam(startAngle, startAngle + SweepAngle, Duration);
			}

			// The loop returns on its first pass, so this checks the beam once per tick. The node
			// runs until the beam stops.
			while (beam.IsRunning()) {
				return SetCurrentState(ReturnState.Running);
			}

			return SetFinalState(ReturnState.Success);
		}

		private float FindStartAngle(Context ctx) {
			var parent = ctx.Get<BehaviorTreeEnemy>(ParentName);
			if (parent.HasTarget()) {
				var target = parent.GetTarget();
				var targetVector = target.transform.position - parent.transform.position;
				targetVector.Normalize();

				var angleInRadians = Mathf.Atan2(targetVector.y, targetVector.x);
				return angleInRadians * 180f / Mathf.PI;
			} else {
				// Without a target the center is a random whole degree from 0 to 359, since the
				// int Range excludes 360.
				return UnityEngine.Random.Range(0, 360);
			}
		}
	}
}
