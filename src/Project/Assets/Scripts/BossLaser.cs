/*
 * Drives a boss laser's visuals and damage. The StartLaser coroutine grows the start cap and then
 * the beam with tweens, taking half the server ping off those phases so late clients catch up. The
 * EndLaser coroutine shrinks the beam and then the start cap, and afterwards stops the particles
 * and the sound. LateUpdate keeps the end cap pinned to EndcapTransform while it is shown.
 * OnLaserHit applies damage either locally or only on the peer responsible for the boss.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Alsatix.Networking;
using Auditory;

namespace Alsatix.Monocles {

	public class BossLaser : MonoBehaviour {

		public List<SpriteAnimator> Animators;
		public SpriteRenderer Endcap;
		public Transform EndcapTransform;
		public SpriteRenderer Laser;
		public int LaserDamage;
		public ParticleSystem LaserParticles;
		public string LaserSFX;
		public SkullBoss Parent;
		public SpriteRenderer Startcap;

		private void Start () {}

		public void SetLength(float length) {
			// Maps a world length to the beam's x scale. For example, length 8.6 gives (8.6 - 1.6)
			// / 1.75 = 4, the same full scale StartLaser tweens to.
			float lenScale = (length - 1.6f) / 1.75f;
			Laser.transform.localScale = new Vector3(lenScale, 1, 1);
			Endcap.transform.position = EndcapTransform.position;
		}

		private void LateUpdate() {
			if (Endcap.gameObject.activeSelf) {
				Endcap.transform.position = EndcapTransform.position;
			}
		}

		public IEnumerator StartLaser() {
			// This is half the server ping as converted by DataPacking, and it is taken off the
			// 0.33 s grow phases.
			float offset = DataPacking.MillisecondsToFloat(NetworkManager.ServerPing) / 2;
			// Example: an offset of 0.05 leaves a 0.28 s start-cap tween. An offset of 0.33 or
			// more skips the tween.
			float time = Mathf.Max(0, .33f - offset);
			Startcap.gameObject.SetActive(true);
			Startcap.transform.localScale = new Vector3(0, 1, 1);
			GoTweenConfig config = new GoTweenConfig();
			config.scale(1f, false).setEaseType(GoEaseType.QuadInOut);
			GoTween tween = Go.to(Startcap.transform, time, config);
			// With no time left, the wait is skipped and the cap snaps straight to full scale.
			if (time > 0) {
				yield return StartCoroutine(tween.waitForCompletion());
			} else {
				Startcap.transform.localScale = Vector3.one;
			}

			// Lag beyond the first phase comes off the beam phase. For example, an offset of 0.4
			// leaves 0.07 here, so the beam grows over 0.26 s.
			offset = Mathf.Max(0, offset - .33f);
			time = .33f - offset;

			Laser.transform.localScale = new Vector3(0, 1, 1);
			Laser.gameObject.SetActive(true);
			Endcap.gameObject.SetActive(true);
			config = new GoTweenConfig();
			config.scale(new Vector3(4, 1, 1), false).setEaseType(GoEaseType.QuadIn);
			tween = Go.to(Laser.transform, time, config);
			PlayAnimators(true);
			LaserParticles.Play();
			var sfx = Catalog<SoundEffect>.GetEntryByName(LaserSFX);
			sfx.Play(GetComponent<AudioSource>());
			if (time > 0) {
				yield return StartCoroutine(tween.waitForCompletion());
			} else {
				Laser.transform.localScale = new Vector3(4, 1, 1);
			}
		}

		public IEnumerator EndLaser() {
			GoTweenConfig config = new GoTweenConfig();
			config.scale(new Vector3(0, 1, 1), false).setEaseType(GoEaseType.QuadOut);
			GoTween tween = Go.to(Laser.transform, .33f, config);
			yield return StartCoroutine(tween.waitForCompletion());
			Laser.gameObject.SetActive(false);
			Endcap.gameObject.SetActive(false);
			PlayAnimators(false);
			
			config = new GoTweenConfig();
			config.scale(new Vector3(0, 1, 1), false).setEaseType(GoEaseType.ElasticInOut);
			tween = Go.to(Startcap.transform, .33f, config);
			yield return StartCoroutine(tween.waitForCompletion());
			Startcap.gameObject.SetActive(false);
			LaserParticles.Stop();
			var sfx = Catalog<SoundEffect>.GetEntryByName(LaserSFX);
			sfx.Stop(GetComponent<AudioSource>());
		}

		/// <summary>
		/// In offline games every hit damages the player. In networked games only the peer
		/// responsible for the boss applies it, so each hit counts once.
		/// </summary>
		public void OnLaserHit(Player p) {
			if (!NetworkManager.IsNetworkedGame)
			{
				var destroyable = p.GetComponent<Destroyable>();
				destroyable.TakeGenericHit(Parent, LaserDamage);
			}
			else
			{
				if (NetworkManager.ResponsibleForObject(Parent.GetNetworkedObject()))
				{
					var destroyable = p.GetComponent<Destroyable>();
					destroyable.TakeGenericHit(Parent, LaserDamage);
				}
			}
		}

		private void PlayAnimators(bool val) {
			foreach(var animator in Animators) {
				if (val) {
					animator.Play();
				} else {
					animator.Stop();
				}
			}
		}

	}
}
