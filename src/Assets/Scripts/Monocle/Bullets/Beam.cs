/*
 * Builds and drives a beam attached to an owner. CreateBeam assembles a child hierarchy of
 * sprites, a trigger collider, particles and an optional audio source, and FireBeam then runs it
 * as a coroutine sequence of expand, sweep and retract. The Call methods are the entry points: in
 * a networked game only the peer responsible for the object sends the matching RPC, and offline
 * the method runs directly. CreateBeam has to run before FireBeam or Update, since both use the
 * objects it builds. Length is found by raycasting, and contacts reach OnTriggerEnter through a
 * TriggerProxy on the beam sprite, which damages anything carrying one of TagsToHit.
 */
using System.Collections;
using System.Collections.Generic;
using BetterTags;
using UnityEngine;
using Alsatix.Networking;

namespace Alsatix.Monocles
{
    public class Beam : MonocleBehavior
    {
        /// <summary>
        /// Set from CreateBeam. When true, FireBeam starts and stops the three SpriteAnimators,
        /// which are created only in that case.
        /// </summary>
        private bool _animated;
        /// <summary>
        /// World height of the body sprite, used as the trigger collider's Y size.
        /// </summary>
        private float _beamHeight;
        /// <summary>
        /// Upper bound for the raycast in GetLengthAtAngle, and the length returned when nothing is
        /// hit.
        /// </summary>
        private float _maxLength;
        /// <summary>
        /// True from the start of FireBeam until the beam has retracted and been hidden; reported
        /// by IsRunning.
        /// </summary>
        private bool _running;
        /// <summary>
        /// Local offsets stored at creation and reapplied every frame in Update, so the beam stays
        /// at the same spot relative to its parent.
        /// </summary>
        private float _xOffset;
        private float _yOffset;
        public SpriteAnimator BeamAnimator;
        /// <summary>
        /// Stretched along X to set the beam length. Its child sprite and BeamEndLocator scale with
        /// it, while the caps under BeamOffset keep their size.
        /// </summary>
        public GameObject BeamBody;

        public int BeamDamage;
        public GameObject BeamEnd;
        public SpriteAnimator BeamEndAnimator;
        /// <summary>
        /// Child of BeamBody placed at one sprite length, so after scaling it marks the tip.
        /// BeamEnd is snapped to it each frame.
        /// </summary>
        public GameObject BeamEndLocator;
        public SpriteRenderer BeamEndSprite;
        /// <summary>
        /// Rotating root of the visual hierarchy; turning it aims the body and both caps together.
        /// </summary>
        public GameObject BeamOffset;
        public SpriteRenderer BeamSprite;
        public GameObject BeamStart;
        public SpriteAnimator BeamStartAnimator;

        public SpriteRenderer BeamStartSprite;
        public Actor Owner;
        public DataDrivenParticleEffect Particles;

        public string BeamSFX;

        /// <summary>
        /// A collider is hit if it carries any of these tags; an empty list hits nothing.
        /// </summary>
        public List<string> TagsToHit;

        private AudioSource _audioSource;

        public bool IsRunning()
        {
            return _running;
        }

        /// <summary>
        /// Offline, the beam is built directly. In a networked game only the responsible peer sends
        /// the CreateBeam RPC with SendOptions.All, and other peers do nothing here.
        /// </summary>
        public void CallCreateBeam(bool animated,
                                    string beamAsset,
                                    string startCapAsset,
                                    string endCapAsset,
                                    string particles,
                                    float xOffset,
                                    float yOffset,
                                    float length,
                                    string beamsfx)
        {
            if (NetworkManager.IsNetworkedGame)
            {
                if (NetworkManager.ResponsibleForObject(NetworkObj))
                {
                    Rpc("CreateBeam", SendOptions.All, animated, beamAsset, startCapAsset, endCapAsset, particles, xOffset, yOffset, length, beamsfx);
                }
            }
            else
            {
                CreateBeam(animated, beamAsset, startCapAsset, endCapAsset, particles, xOffset, yOffset, length, beamsfx);
            }
        }

        [ServerRpc]
        private void CreateBeam(bool animated,
                                string assetName,
                                string startCapAsset,
                                string endCapAsset,
                                string particles,
                                float xOffset,
                                float yOffset,
                                float length,
                                string beamsfx)
        {
            // The offsets are stored as well as applied because Update reasserts them every frame.
            transform.localPosition = new Vector3(xOffset, yOffset);
            _xOffset = xOffset;
            _yOffset = yOffset;
            _animated = animated;
            _maxLength = length;

            BeamSFX = beamsfx;
            // The audio source is created only for a non-null sound name, and FireBeam checks
            // BeamSFX the same way before touching it.
            if (beamsfx != null)
            {
                _audioSource = CreateSource();
            }

            // The hierarchy runs from this object to BeamOffset (rotated) to BeamBody (scaled on
            // X), which holds the sprite and the end locator. The start and end caps sit directly
            // under BeamOffset, so they are not stretched.
            BeamOffset = new GameObject("Beam Offset");
            BeamOffset.transform.parent = transform;
            BeamOffset.transform.localPosition = Vector3.zero;

            BeamBody = new GameObject("Beam");
            BeamBody.transform.parent = BeamOffset.transform;
            BeamBody.transform.localPosition = Vector3.zero;

            var beamObj = new GameObject("Beam Sprite");
            beamObj.transform.parent = BeamBody.transform;
            BeamSprite = beamObj.AddComponent<SpriteRenderer>();
            BeamSprite.sortingLayerName = "Effects";
            BeamSprite.sortingLayerID = 0;

            BeamStart = new GameObject("Beam Start");
            BeamStart.transform.parent = BeamOffset.transform;
            BeamStart.transform.localPosition = Vector3.zero;
            BeamStartSprite = BeamStart.AddComponent<SpriteRenderer>();
            BeamStartSprite.sortingLayerName = "Effects";
            BeamStartSprite.sortingOrder = 1;

            BeamEnd = new GameObject("Beam End");
            BeamEnd.transform.parent = BeamOffset.transform;
            BeamEnd.transform.localPosition = new Vector3(0, 0, 0);
            BeamEndSprite = BeamEnd.AddComponent<SpriteRenderer>();
            BeamEndSprite.sortingLayerName = "Effects";
            BeamEndSprite.sortingOrder = 1;

            // Particles are parented to the end cap so they travel with the beam tip.
            var particlesObj = new GameObject("Particles");
            particlesObj.transform.parent = BeamEnd.transform;
            particlesObj.transform.localPosition = Vector3.zero;
            Particles = particlesObj.AddComponent<DataDrivenParticleEffect>();
            Particles.Data = Catalog<ParticleData>.GetEntryByName(particles);

            // Animated beams get a SpriteAnimator on each of the three renderers; static beams
            // take single sprites from SpriteCatalog.
            if (animated)
            {
                BeamAnimator = beamObj.AddComponent<SpriteAnimator>();
                BeamAnimator.Renderer = BeamSprite;
                BeamAnimator.ConfigWithAssetName(assetName);

                BeamStartAnimator = BeamStart.AddComponent<SpriteAnimator>();
                BeamStartAnimator.Renderer = BeamStartSprite;
                BeamStartAnimator.ConfigWithAssetName(startCapAsset);

                BeamEndAnimator = BeamEnd.AddComponent<SpriteAnimator>();
                BeamEndAnimator.Renderer = BeamEndSprite;
                BeamEndAnimator.ConfigWithAssetName(endCapAsset);
            }
            else
            {
                BeamSprite.sprite = SpriteCatalog.Instance.GetSprite(assetName);
                BeamStartSprite.sprite = SpriteCatalog.Instance.GetSprite(startCapAsset);
                BeamEndSprite.sprite = SpriteCatalog.Instance.GetSprite(endCapAsset);
            }

            // The body renderer must have a sprite by this point in either branch. Width in world
            // units is pixel width over pixels per unit, so 64 px at 32 ppu gives 2. The sprite is
            // shifted by half of that so it extends out from the origin rather than being centred
            // on it.
            float beamLength = BeamSprite.sprite.rect.width / BeamSprite.sprite.pixelsPerUnit;
            beamObj.transform.localPosition = new Vector3(
                beamLength / 2.0f,
                0,
                0
            );

            _beamHeight = BeamSprite.sprite.rect.height / BeamSprite.sprite.pixelsPerUnit;

            // The trigger's X size of 1 is stretched by BeamBody's X scale together with the
            // sprite. Its height matches the sprite and its depth is 0.2.
            var triggerComp = beamObj.AddComponent<BoxCollider>();
            triggerComp.isTrigger = true;
            triggerComp.size = new Vector3(1.0f, _beamHeight, 0.2f);

            // Trigger events on the sprite object are forwarded to this component, which is how
            // OnTriggerEnter below receives them.
            TriggerProxy proxy = beamObj.AddComponent<TriggerProxy>();
            proxy.Handler = this;
            proxy.ProxyEnter = true;

            BeamEndLocator = new GameObject("Beam End Locator");
            BeamEndLocator.transform.parent = BeamBody.transform;
            // With BeamBody scaled by s on X, this locator ends up s times beamLength from the
            // origin. For example, beamLength 1 and s 3 put it 3 units out.
            BeamEndLocator.transform.localPosition = new Vector3(beamLength, 0, 0);
        }

        /// <summary>
        /// Same routing as CallCreateBeam; offline, the sequence runs as a coroutine on this
        /// component.
        /// </summary>
        public void CallFireBeam(float startAngle, float endAngle, float duration)
        {
            if (NetworkManager.IsNetworkedGame)
            {
                if (NetworkManager.ResponsibleForObject(NetworkObj))
                {
                    Rpc("FireBeam", SendOptions.All, startAngle, endAngle, duration);
                }
            }
            else
            {
                this.StartCoroutine(FireBeam(startAngle, endAngle, duration));
            }
        }

        /// <summary>
        /// Runs one full shot. It resets to zero length at startAngle and shows the beam, then
        /// starts animations, particles and sound. Expand, sweep and retract run in that order,
        /// each awaited before the next, and finally the effects stop and the beam is hidden.
        /// _running brackets the whole sequence.
        /// </summary>
        [ServerRpc]
        private IEnumerator FireBeam(float startAngle, float endAngle, float duration)
        {
            _running = true;

            ResetToStart(startAngle);
            SetVisible(true);

            if (_animated)
            {
                StartAnimations();
            }

            Particles.Play();
            if (BeamSFX != null)
            {
                var sfx = Catalog<Auditory.SoundEffect>.GetEntryByName(BeamSFX);
                sfx.Play(_audioSource);
            }

            yield return StartCoroutine(ExpandBeam(startAngle));

            yield return StartCoroutine(SweepBeam(startAngle, endAngle, duration));

            yield return StartCoroutine(RetractBeam(endAngle));

            if (BeamSFX != null)
            {
                _audioSource.Stop();
            }

            Particles.Stop();

            if (_animated)
            {
                StopAnimations();
            }

            SetVisible(false);

            _running = false;
        }

        private void StartAnimations()
        {
            BeamAnimator.Play();
            BeamStartAnimator.Play();
            BeamEndAnimator.Play();
        }

        private void StopAnimations()
        {
            BeamAnimator.Stop();
            BeamStartAnimator.Stop();
            BeamEndAnimator.Stop();
        }

        /// <summary>
        /// Zero X scale gives the beam no length until ExpandBeam grows it.
        /// </summary>
        private void ResetToStart(float startAngle)
        {
            BeamBody.transform.localScale = new Vector3(0, 1, 1);
            BeamOffset.transform.rotation = Quaternion.Euler(0, 0, startAngle);
        }

        private void SetVisible(bool state)
        {
            BeamOffset.SetActive(state);
        }

        /// <summary>
        /// Grows the beam over 0.2 s to the length measured once at startAngle. With length 6,
        /// scale.x is 6 × 0.5 = 3 at 0.1 s. The loop exits once time passes 0.2, and the assignment
        /// after it sets exactly the full length, since the last frame inside the loop can stop
        /// short.
        /// </summary>
        private IEnumerator ExpandBeam(float startAngle)
        {
            Quaternion rot;
            const float duration = 0.2f;
            var time = 0.0f;

            rot = Quaternion.Euler(0, 0, startAngle);
            BeamOffset.transform.rotation = rot;

            var length = GetLengthAtAngle();
            var scale = BeamBody.transform.localScale;

            while (time <= duration)
            {
                scale.x = length*Mathf.Clamp01(time/duration);
                BeamBody.transform.localScale = scale;
                time += Time.deltaTime;
                // BeamEnd is not under BeamBody, so it is moved to the locator's world position
                // each frame to stay on the tip.
                BeamEnd.transform.position = BeamEndLocator.transform.position;
                yield return 0;
            }

            scale.x = length;
            BeamBody.transform.localScale = scale;

            BeamEnd.transform.position = BeamEndLocator.transform.position;
        }

        /// <summary>
        /// Turns BeamOffset linearly from startAngle to endAngle over duration and re-measures the
        /// length every frame, so the beam stops at whatever it meets. Going from 0° to 90° over 2
        /// s gives 45° at 1 s.
        /// </summary>
        private IEnumerator SweepBeam(float startAngle, float endAngle, float duration)
        {
            float time;
            float angleDelta;
            Quaternion rot;

            angleDelta = endAngle - startAngle;
            time = 0.0f;
            while (time <= duration)
            {
                var perc = Mathf.Clamp01(time/duration);
                rot = Quaternion.Euler(0, 0, startAngle + angleDelta*perc);
                BeamOffset.transform.rotation = rot;

                // Y and Z come from this object's own scale; only X is replaced by the measured
                // length.
                var scale = transform.localScale;
                scale.x = GetLengthAtAngle();
                BeamBody.transform.localScale = scale;

                time += Time.deltaTime;
                BeamEnd.transform.position = BeamEndLocator.transform.position;
                yield return 0;
            }
        }

        /// <summary>
        /// Casts from the beam origin along BeamOffset's local right, which is the aim direction,
        /// up to _maxLength. The mask is the single layer numbered five above this object's layer.
        /// Returns the hit distance, or _maxLength when nothing is hit.
        /// </summary>
        private float GetLengthAtAngle()
        {
            RaycastHit hit;
            if (Physics.Raycast(BeamOffset.transform.position, BeamOffset.transform.right, out hit, _maxLength,
                1 << (gameObject.layer + 5)))
            {
                return hit.distance;
            }

            return _maxLength;
        }

        /// <summary>
        /// Mirror of ExpandBeam over 0.05 s. The length measured once at endAngle shrinks linearly
        /// to zero, so length 6 at 0.025 s gives 3, and the final step forces exactly zero.
        /// </summary>
        private IEnumerator RetractBeam(float endAngle)
        {
            const float duration = 0.05f;
            var time = 0.0f;
            var rot = Quaternion.Euler(0, 0, endAngle);
            BeamOffset.transform.rotation = rot;

            var length = GetLengthAtAngle();
            var scale = BeamBody.transform.localScale;

            while (time <= duration)
            {
                scale.x = length*(1.0f - Mathf.Clamp01(time/duration));
                BeamBody.transform.localScale = scale;

                BeamEnd.transform.position = BeamEndLocator.transform.position;

                time += Time.deltaTime;
                yield return 0;
            }
            scale.x = 0.0f;
            BeamBody.transform.localScale = scale;
            BeamEnd.transform.position = BeamEndLocator.transform.position;
        }

        /// <summary>
        /// Pins the local position to the creation offsets and reasserts the sorting layer each
        /// frame. BeamSprite is dereferenced here, so CreateBeam has to run first.
        /// </summary>
        private void Update()
        {
            transform.localPosition = new Vector3(_xOffset, _yOffset);
            BeamSprite.sortingLayerName = "Effects";
        }

        /// <summary>
        /// Called through the TriggerProxy when the beam collider touches something. Damage grows
        /// with an Enemy owner's loop count: BeamDamage 10 with loop count 2 deals 10 × 3 = 30.
        /// Other owners deal plain BeamDamage. The hit carries no knockback, is located at the
        /// beam's origin, and needs Owner to be set.
        /// </summary>
        private void OnTriggerEnter(Collider c)
        {
            if (TagMatch(c))
            {
                var meat = c.GetComponent<Destroyable>();
                var hit = new HitData();

                hit.Attacker = Owner.gameObject;
                if (Owner is Enemy)
                {
                    var owner = (Enemy) Owner;
                    hit.Damage = this.BeamDamage * (owner.GetLoopCount() + 1);
                }
                else
                {
                    hit.Damage = this.BeamDamage;
                }
                hit.Knockback = 0;
                hit.Location = transform.position;
                meat.TakeDamage(hit);
            }
        }

        /// <summary>
        /// Linear scan that returns true on the first tag present; an empty list returns false.
        /// </summary>
        private bool TagMatch(Collider c)
        {
            for (var i = 0; i < TagsToHit.Count; i++)
            {
                if (c.gameObject.HasTag(TagsToHit[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fully 3D source that fades linearly between 12 and 18 units. playOnAwake is off, so it
        /// sounds only when FireBeam plays the effect, and FireBeam stops it after retraction.
        /// </summary>
        private AudioSource CreateSource()
        {
            var src = gameObject.AddComponent<AudioSource>();
            src.minDistance = 12.0f;
            src.maxDistance = 18.0f;
            src.rolloffMode = AudioRolloffMode.Linear;
            src.spatialBlend = 1.0f;
            src.playOnAwake = false;
            return src;
        }

    }
}
