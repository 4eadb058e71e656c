/*
 * Drives a Player as a computer-controlled follower that moves toward a point one unit from
 * MainPlayer and aims at the nearest enemy within Range. Update moves that point to a new random
 * direction at random intervals. LateUpdate then turns the distance to that point into a smoothed
 * move direction and a look direction, and passes both to Player.HandleMovement.
 */
using UnityEngine;

using BetterTags;
using Alsatix.Monocles;




public class AIPlayer : MonoBehaviour {
  public int ColorScheme;
	public Player MainPlayer;
	public Player Player;
	public bool UseShotgun;
	public Vector3 PlayerOffset;
	public float Range;
	public float ChangeRate;
	private Vector3 _dir;
	private float _sinceLastChange;




	/// <summary>
	/// Starting the change timer at a random value staggers the first offset change across several
	/// AI players.
	/// </summary>
	private void Start () {
		this.Player.AIDriven = true;
		// A normalized random point on the unit circle puts the follow target exactly one unit
		// from MainPlayer.
		this.PlayerOffset = Random.insideUnitCircle.normalized;
		this._sinceLastChange = Random.Range(0, this.ChangeRate);
	}


	private void Update () {
		this._sinceLastChange += Time.deltaTime;

		if (this._sinceLastChange >= this.ChangeRate) {
			// Restarting the timer in [0, ChangeRate/2) means the next change comes after between
			// half of ChangeRate and the full ChangeRate seconds.
			this._sinceLastChange = Random.Range(0, this.ChangeRate / 2);
			this.PlayerOffset = Random.insideUnitCircle.normalized;
		}
	}


	private void LateUpdate () {
		var newDir = (this.MainPlayer.transform.position + this.PlayerOffset) - this.transform.position;

		// Inside 2 units of the target the AI stops at once: both the target direction and the
		// smoothed direction are zeroed, so no leftover drift remains.
		if (newDir.magnitude < 2) {
			newDir = Vector2.zero;
			this._dir = Vector2.zero;
		} else {
			newDir.Normalize();
		}

		// Moving only 1% toward the new direction each frame gives gradual turns instead of sudden
		// ones.
		this._dir = Vector3.Lerp(this._dir, newDir, 0.01f);

		var enemy = this.FindNearestEnemy(this.Range);

		Vector3 look;

		if (enemy == null) {
			look = Vector3.zero;
		} else {
			look = enemy.transform.position - this.transform.position;
		}

		// With no enemy, look stays zero, and normalizing a zero vector leaves it zero.
		look.Normalize();

		this.Player.HandleMovement(this._dir, look, false);
	}




	/// <summary>
	/// Compares squared distances so that only one square root is needed, for the final range
	/// check. With "&lt;=" a tie goes to the later object in the list.
	/// </summary>
	private Enemy FindNearestEnemy(float range) {
		var enemies = TagSystem.AllGameObjectsForTag("enemy");
		var minD = float.MaxValue;
		GameObject closest = null;

		foreach (var go in enemies) {
			var dif = go.transform.position - this.transform.position;
			var d = dif.sqrMagnitude;

			if (d <= minD) {
				closest = go;
				minD = d;
			}
		}

		if (closest == null) {
			return null;
		}

		if (Mathf.Sqrt(minD) > this.Range) {
			return null;
		}

		return closest.GetComponent<Enemy>();
	}
}
