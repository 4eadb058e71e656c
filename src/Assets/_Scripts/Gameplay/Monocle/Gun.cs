/*
 * Controls one weapon held by a Player: firing timing, heat and overheat, bullet spawning, recoil
 * and on-screen aim. Each frame Update first cools the gun through UpdateHeatLevels, then, if the
 * gun is enabled, asks ShouldFire whether a shot is due and fires as a projectile or stream gun.
 * SpawnBullet creates one bullet per entry in BulletAngles and adds heat for each. When heat
 * reaches HeatBuffer, firing is blocked until OverheatPenalty seconds pass. Most numbers go
 * through GetModifiedStat, which applies the player's relics and inventory. Callers aim with
 * SetAngle and toggle IsFiring through StartFiring and StopFiring.
 */
using System.Collections;
using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles {
  public class Gun : MonoBehaviour {
    [Header("Base")]
    public string id;
    public GunType Type;
    public GameObject Bullet;
    public string FireSFX;
    public bool IsFiring;
    [Header("Burst")]
    public bool IsBurstGun;
    public int BulletsPerBurst;
    public float BurstFireTime;
    [Header("Shot Settings")]
    public float FireRate;
    public float TimePerFuel;
    public float FlashDuration;
    /// <summary>
    /// Angle offsets in degrees around the aim angle, one bullet per entry.
    /// </summary>
    public float[] BulletAngles;
    public float OriginOffset;
    [Header("Overheat")]
    public float HeatBuffer;
    public float HeatPerBullet;
    public float CooldownPerSecond;
    public float CooldownDelay;
    public float OverheatPenalty;
    public float PlayerKickbackForce;
    public float PlayerKickbackTime;
    [Header("HUD Stuff")]
    public string SelectedSprite;
    public string UnselectedSprite;
    [Header("References")]
    public Transform SpawnPoint;
    public SpriteRenderer GunSprite;
    public GameObject MuzzleFlash;
    public SpriteRenderer MuzzleFlashSprite;
    public Player Player;
    public string OverheatParticleSystem = "base-gun_overheat";

    [Header("Kickback/Shake Effects")]
    public float KickbackAmount = 0.125f;
    public float KickbackDuration = 0.05f;
    public float ShakeAmount = 0.04f;
    public float ShakeDuration = 0.033f;

    /// <summary>
    /// True from the moment heat hits HeatBuffer until OverheatPenalty seconds have passed.
    /// </summary>
    private bool _inOverheat;
    private float _sinceOverheat;
    private float _currentHeatLevel;
    private float _sinceStoppedFiring;
    private bool _isBurstFiring;
    private float _sinceLastBurstFire;
    private int _burstCount;
    private float _angle;
    private Vector3 _basePosition;
    /// <summary>
    /// Grows by the fire rate on each stream shot and wraps at TimePerFuel.
    /// </summary>
    private float _fireTime;
    private float _sinceLastFire;
    private float _sinceMuzzleFlash;
    private bool _isEnabled;
    private DataDrivenParticleEffect _overheatParticles;




    /// <summary>
    /// Disabling also stops firing, which ends stream audio and hides the muzzle flash.
    /// </summary>
    public void SetEnabled(bool isEnabled) {
      this._isEnabled = isEnabled;
      this.GunSprite.enabled = isEnabled;

      if (!isEnabled) {
        this.StopFiring();
      }
    }


    /// <summary>
    /// Aim may change only while no muzzle flash is showing.
    /// </summary>
    public bool CanRotate() {
      return this.MuzzleFlash == null || !this.MuzzleFlash.activeSelf;
    }




    private void Start() {
      this._basePosition = this.transform.localPosition;
      // Starting the fire timer full lets the first trigger pull fire at once.
      this._sinceLastFire = this.FireRate;

      var go = new GameObject("overheat particles");
      go.transform.parent = this.transform;
      go.transform.localPosition = this.SpawnPoint.localPosition;
      this._overheatParticles = go.AddComponent<DataDrivenParticleEffect>();
      this._overheatParticles.Data = Catalog<ParticleData>.GetEntryByName(this.OverheatParticleSystem);
    }




    private void Update() {
      // Heat cools even while the gun is disabled, because this runs before the enabled check.
      this.UpdateHeatLevels();

      if (!this._isEnabled) {
        return;
      }

      switch (this.Type) {
        case GunType.Projectile:
          this.UpdateProjectileGun();
          break;
        case GunType.Stream:
          this.UpdateStreamGun();
          break;
      }
    }


    private void UpdateHeatLevels() {
      // Tints the gun from white toward red by heat fraction, for example 30% red at 3 of 10 heat.
      this.GunSprite.color = Color.Lerp(Color.white, Color.red, this.GetHeatBufferPercentage());

      // During overheat the gun cools at CooldownPerSecond no matter what CooldownDelay is, and
      // the return skips the regular cooling below until the penalty has run out.
      if (this._inOverheat) {
        this._sinceOverheat += Time.deltaTime;
        this._currentHeatLevel -= this.CooldownPerSecond * Time.deltaTime;
        this._currentHeatLevel = Mathf.Clamp(this._currentHeatLevel, 0, this.HeatBuffer);
        this._sinceStoppedFiring = Mathf.Clamp(this._sinceStoppedFiring + Time.deltaTime, 0, this.CooldownDelay);

        if (this._isEnabled && !this._overheatParticles.IsPlaying) {
          this._overheatParticles.gameObject.layer = this.gameObject.layer;
          this._overheatParticles.Play();
        }

        if (this._sinceOverheat >= this.OverheatPenalty) {
          this._inOverheat = false;
          this._sinceOverheat = 0;
          this._overheatParticles.Stop();
        } else {
          return;
        }
      } else if (this.CooldownDelay > 0) {
        if (this.IsFiring) {
          this._sinceStoppedFiring = 0;
        } else {
          this._sinceStoppedFiring = Mathf.Clamp(this._sinceStoppedFiring + Time.deltaTime, 0, this.CooldownDelay);
        }

        if (this._sinceStoppedFiring < this.CooldownDelay) {
          return;
        }
      }

      this._currentHeatLevel -= this.CooldownPerSecond * Time.deltaTime;
      this._currentHeatLevel = Mathf.Clamp(this._currentHeatLevel, 0, this.HeatBuffer);
    }




    public bool IsOverheating() {
      return this._inOverheat;
    }


    public float GetHeatBufferPercentage() {
      return Mathf.Clamp01(this._currentHeatLevel / this.HeatBuffer);
    }


    public float GetOverheatPercRemaining() {
      // For example, 0.5 s into a 2 s penalty gives 0.75 remaining.
      return 1 - Mathf.Clamp01(this._sinceOverheat / this.OverheatPenalty);
    }




    private void UpdateStreamGun() {
      if (!this._inOverheat && this.ShouldFire()) {
        this.FireStream();
      }

      this.UpdateMuzzleFlash();
    }


    private bool ShouldFire() {
      if (this.IsBurstGun) {
        return this.ShouldBurstFire();
      }

      return this.StandardShouldFire();
    }


    /// <summary>
    /// The first shot of a burst comes from the normal fire-rate check. After that, the burst fires
    /// every BurstFireTime whether or not the trigger is still held. With BulletsPerBurst 3, the
    /// follow-up shots raise _burstCount to 1 and then to 2, which reaches 3 − 1 and ends the
    /// burst, so 3 shots in all.
    /// </summary>
    private bool ShouldBurstFire() {
      if (this._isBurstFiring) {
        this._sinceLastBurstFire += Time.deltaTime;

        if (this._sinceLastBurstFire >= this.BurstFireTime) {
          // Subtracting, rather than zeroing, carries the extra frame time into the next burst
          // shot.
          this._sinceLastBurstFire -= this.BurstFireTime;
          this._burstCount++;

          if (this._burstCount >= this.BulletsPerBurst - 1) {
            this._isBurstFiring = false;
            this._sinceLastBurstFire = 0;
            this._burstCount = 0;
          }

          return true;
        }

        return false;
      }

      var shouldFire = this.StandardShouldFire();

      if (shouldFire) {
        this._isBurstFiring = true;
      }

      return shouldFire;
    }


    /// <summary>
    /// FireRate is the number of seconds between shots. The timer stops growing once it reaches the
    /// interval. Firing subtracts the interval, so with a 0.2 s rate a shot at 0.23 leaves 0.03
    /// toward the next one.
    /// </summary>
    private bool StandardShouldFire() {
      var fireRate = this.GetModifiedStat(this.FireRate, EffectStatOptions.FireRate);

      if (this._sinceLastFire < fireRate) {
        this._sinceLastFire += Time.deltaTime;
      }

      if (this.IsFiring && this._sinceLastFire >= fireRate) {
        this._sinceLastFire -= fireRate;

        return true;
      }

      return false;
    }




    private void UpdateProjectileGun() {
      if (!this._inOverheat && this.ShouldFire()) {
        this.FireProjectile();
      }

      this.UpdateMuzzleFlash();
    }


    private void FireProjectile() {
      this.SpawnBullet();
      this.StartMuzzleFlash();
      this.StartKickback();
      this.ShakeCamera();
      this.PlayAudio();
    }


    /// <summary>
    /// Stream guns show the flash and play audio in StartFiring, so each stream shot only spawns
    /// bullets.
    /// </summary>
    private void FireStream() {
      this.SpawnBullet();
      this._fireTime += this.GetModifiedStat(this.FireRate, EffectStatOptions.FireRate);

      if (this._fireTime >= this.TimePerFuel) {
        this._fireTime -= this.TimePerFuel;
      }
    }




    /// <summary>
    /// Multiplies the base value by the current-level Change of each relic that applies to this gun
    /// and stat, then passes the result to the inventory. For example, a base of 0.2 with relics of
    /// 0.5 and 0.8 becomes 0.08 before the inventory step. With a null relic list the base comes
    /// back without the inventory step.
    /// </summary>
    private float GetModifiedStat(float baseVal, EffectStatOptions stat) {
      var modifiedVal = baseVal;

      if (this.Player.ActiveRelics == null) {
        return modifiedVal;
      }

      for (var i = 0; i < this.Player.ActiveRelics.Count; i++) {
        var ri = this.Player.ActiveRelics[i];

        if (ri == null) {
          continue;
        }

        if (!ri.AppliesToGun(this, stat)) {
          continue;
        }

        modifiedVal *= ri.GetEffectForCurrentLevel().Change;
      }

      modifiedVal = this.Player.Inventory.ModifyGunStat(modifiedVal, this.Type, stat);

      return modifiedVal;
    }


    /// <summary>
    /// Only the first relic that applies supplies the effect. Later matching relics are ignored.
    /// </summary>
    private StatusEffect GetReplacedStatusEffect() {
      if (this.Player.ActiveRelics != null) {
        for (var i = 0; i < this.Player.ActiveRelics.Count; i++) {
          var ri = this.Player.ActiveRelics[i];

          if (ri == null) {
            continue;
          }

          if (!ri.AppliesToGun(this, EffectStatOptions.AddEffect)) {
            continue;
          }

          return ri.GetEffectForCurrentLevel().Effect;
        }
      }

      return null;
    }




    private void SpawnBullet() {
      // Scales the spread: angles of −10, 0 and 10 with an adjustment of 1.5 become −15, 0 and 15.
      var angleAdjust = this.GetModifiedStat(1, EffectStatOptions.GunAngle);

      foreach (var angle in this.BulletAngles) {
        var angleOffset = angle * angleAdjust;
        var bullet = Instantiate(this.Bullet);

        // The spawn point is jittered randomly within a circle of OriginOffset radius.
        bullet.transform.position = this.SpawnPoint.position + (Vector3)Random.insideUnitCircle * this.OriginOffset;
        bullet.transform.rotation = Quaternion.Euler(0, 0, this._angle + angleOffset);
        bullet.SetLayer(LayerMask.NameToLayer("projectile"), this.gameObject.layer);

        var b = bullet.GetComponent<Bullet>();

        b.SetMapLayer(this.gameObject.layer);

        b.ShotBy = this.Player.gameObject;

        var damageModifier = this.Player.GetDamageModifier();

        damageModifier = this.GetModifiedStat(damageModifier, EffectStatOptions.Damage);

        b.SetDamageModifier(damageModifier);
        b.SetBulletLevel(this.Player.GetComboLevel());
        b.Speed *= this.GetModifiedStat(1, EffectStatOptions.BulletSpeed);
        b.Life *= this.GetModifiedStat(1, EffectStatOptions.BulletLife);
        // When nothing modifies MaxHits the modified value is 1, so one hit is added. More than
        // one allowed hit makes the bullet pierce and track what it has hit.
        b.MaxHitCount += Mathf.RoundToInt(this.GetModifiedStat(1, EffectStatOptions.MaxHits));

        if (b.MaxHitCount > 1) {
          b.TrackHits = true;
          b.FireThroughEnemies = true;
        }

        var se = this.GetReplacedStatusEffect();

        if (se != null) {
          b.AppliesStatus = true;
          // A relic's effect is cloned onto the bullet so that changing the duration below leaves
          // the relic's own effect untouched.
          b.ToApply = se.Clone();
        }

        // Duration scaling applies to whichever effect the bullet ends up with, whether it came
        // from a relic or from the prefab.
        se = b.ToApply;

        if (se != null) {
          var effectDurationMod = this.GetModifiedStat(1, EffectStatOptions.EffectDuration);

          se.Duration *= effectDurationMod;
        }

        b.ExplosionRadiusModifier = this.GetModifiedStat(1, EffectStatOptions.ExplosionRadius);

        // Heat is added per bullet, so a three-angle shot adds three times HeatPerBullet.
        this._currentHeatLevel += this.HeatPerBullet;
      }

      if (this.PlayerKickbackTime > 0) {
        // The recoil direction is the unit vector of the aim angle. Both its length and its
        // duration are scaled by the inventory's Recoil stat.
        var dir = Quaternion.Euler(0, 0, this._angle) * Vector3.right;
        var recoil = this.Player.Inventory.ModifyGunStat(1, this.Type, EffectStatOptions.Recoil);

        this.Player.StartGunKickback(recoil * this.PlayerKickbackTime, recoil * this.PlayerKickbackForce * dir);
      }

      // The overheat check runs after every bullet of the shot has been spawned. Heat is clamped
      // to the buffer, and any burst in progress is cancelled.
      if (this._currentHeatLevel >= this.HeatBuffer) {
        this._inOverheat = true;
        this._currentHeatLevel = this.HeatBuffer;
        this._burstCount = 0;
        this._isBurstFiring = false;
        this._sinceLastBurstFire = 0;
        this._overheatParticles.gameObject.layer = this.gameObject.layer;
        this._overheatParticles.Play();
      }
    }


    private void PlayAudio() {
      var se = Catalog<Auditory.SoundEffect>.GetEntryByName(this.FireSFX);

      se.Play(this.GetComponent<AudioSource>());
    }




    private void StartMuzzleFlash() {
      if (this.MuzzleFlash == null) {
        return;
      }

      this._sinceMuzzleFlash = 0;
      this.MuzzleFlash.SetActive(true);

      var sa = this.MuzzleFlash.GetComponent<SpriteAnimator>();

      if (sa != null) {
        sa.Play();
      }
    }




    private void StartKickback() {
      if (this.KickbackAmount == 0) {
        return;
      }

      // Stopping before starting restarts the kick from the start of its motion instead of running
      // two at once. Stopping by name works only because the coroutine was started by name.
      this.StopCoroutine("Kickback");
      this.StartCoroutine("Kickback");
    }


    /// <summary>
    /// Slides the gun back along its local right axis by up to KickbackAmount over
    /// KickbackDuration, then returns it over the same time. With 0.125 and 0.05 s, the offset
    /// halfway through the first phase is 0.0625. It always ends at _basePosition.
    /// </summary>
    private IEnumerator Kickback() {
      var time = 0f;

      while (time < this.KickbackDuration) {
        time += Time.deltaTime;
        time = Mathf.Clamp(time, 0, this.KickbackDuration);

        var perc = time / this.KickbackDuration;
        var offset = this.transform.right * -this.KickbackAmount * perc;

        this.transform.localPosition = this._basePosition + offset;

        yield return null;
      }

      time = 0;

      while (time < this.KickbackDuration) {
        time += Time.deltaTime;
        time = Mathf.Clamp(time, 0, this.KickbackDuration);

        var perc = (this.KickbackDuration - time) / this.KickbackDuration;
        var offset = this.transform.right * -this.KickbackAmount * perc;

        this.transform.localPosition = this._basePosition + offset;

        yield return null;
      }

      this.transform.localPosition = this._basePosition;
    }


    private void UpdateMuzzleFlash() {
      if (this.MuzzleFlash == null) {
        return;
      }

      this._sinceMuzzleFlash += Time.deltaTime;

      if (this._sinceMuzzleFlash >= this.FlashDuration) {
        this.MuzzleFlash.SetActive(false);
      }
    }




    /// <summary>
    /// Only the machine responsible for this player's network object shakes its camera.
    /// </summary>
    private void ShakeCamera() {
      if (!NetworkManager.ResponsibleForObject(this.Player.GetNetworkedObject())) {
        return;
      }

      CameraShake.ShakePlayerCamera(this.ShakeDuration, this.ShakeAmount);
    }




    public void SetAngle(Vector2 direction) {
      // A zero direction falls back to pointing right, giving angle 0.
      if (direction.x == 0 && direction.y == 0) {
        direction.x = 1;
      }

      direction.Normalize();

      // lookTarget minus the spawn point is just direction × 20, so the angle is the angle of
      // direction itself.
      var lookTarget = this.SpawnPoint.transform.position + new Vector3(direction.x, direction.y) * 20;
      var angle_dir = lookTarget - this.SpawnPoint.transform.position;
      var angle = Mathf.Atan2(angle_dir.y, angle_dir.x);

      angle *= Mathf.Rad2Deg;

      // Wraps into [0, 360), for example a direction of (0, −1) gives −90, which becomes 270.
      this._angle = Mathf.Repeat(angle, 360);

      this.UpdateView();
    }


    public void SetAngle(float angle) {
      this._angle = angle;

      this.UpdateView();
    }




    public float GetAngle() {
      return this._angle;
    }




    public void UpdateView() {
      var angle = this._angle;

      // Between 93 and 267 degrees the rotation becomes −(angle + 180), for example 135 becomes
      // −315, which is the same as a 45-degree rotation.
      if (angle > 93 && angle < 267) {
        angle += 180;
        angle = -angle;
      }

      this.transform.localRotation = Quaternion.Euler(0, 0, angle);

      // Near straight down (265–275 degrees) the gun is flipped vertically.
      if (this._angle > 265 && this._angle < 275) {
        this.transform.localScale = new Vector3(1, -1, 1);
      }
      else {
        this.transform.localScale = Vector3.one;
      }

      var order = this.Player.Renderer.sortingOrder;

      // The gun is drawn one layer behind the player's sprite when the player faces away, and one
      // layer in front otherwise.
      if (this.Player.BackFacing) {
        order--;
      }
      else {
        order++;
      }

      if (this.GunSprite.sortingOrder != order) {
        this.GunSprite.sortingOrder = order;
      }

      this.GunSprite.sortingOrder = order;

      if (this.MuzzleFlashSprite != null) {
        this.MuzzleFlashSprite.sortingOrder = order;
      }
    }




    public void StartFiring(float angle) {
      // Pulling the trigger during overheat is ignored entirely, including the aim change.
      if (this._inOverheat) {
        return;
      }

      this.SetAngle(angle);
      this.IsFiring = true;

      if (this.Type == GunType.Stream) {
        var se = Catalog<Auditory.SoundEffect>.GetEntryByName(this.FireSFX);

        // Stream guns play a looping sound sequence and show the flash for as long as firing
        // lasts.
        this.StartCoroutine(se.PlaySequence(this.GetComponent<AudioSource>()));
        this.StartMuzzleFlash();
      }
    }


    public void StopFiring() {
      this.IsFiring = false;

      if (this.Type == GunType.Stream) {
        var se = Catalog<Auditory.SoundEffect>.GetEntryByName(this.FireSFX);

        // Ends the sound sequence started in StartFiring, and also any Kickback coroutine running
        // on this gun.
        this.StopAllCoroutines();

        var aus = this.GetComponent<AudioSource>();

        if (se != null && aus != null) {
          se.StopSequence(aus);
        }
      }

      if (this.MuzzleFlash != null) {
        this.MuzzleFlash.SetActive(false);
      }

      if (this._overheatParticles != null) {
        this._overheatParticles.Stop();
      }
    }
  }
}
