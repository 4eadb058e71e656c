/*
 * Health component for actors and other hittable objects. Only the server, or an offline game,
 * applies damage; other clients just play a local "fake" flash. Damage is divided by armor from
 * relics, and max HP is multiplied by relic effects. Reaching zero HP goes through CallDie to
 * DestroyableDie, which sends a "Die" message. Flash colors are packed into an int to travel over
 * RPC and are applied through the "_FlashColor" material property. Update runs the invincibility
 * blink and then the flash timer, while NetSerialize shares CurrentHP only when it has changed.
 */
using UnityEngine;
using Alsatix.Networking;
using BetterTags;

namespace Alsatix.Monocles {
  public class Destroyable : IDestroyable {
    public bool SpecialHandling = false; // if true, Die will be called on the Actor in another component
    public float FlashTime = 0.16f;
    public int HP;
    public Color FlashColor;
    public bool ShouldFlashOnLowHealth = false;
    public float LowHealthFlashInterval;
    /// <summary>
    /// Fraction of max HP, e.g. 0.25 starts low-health flashing at a quarter of max HP.
    /// </summary>
    public float LowHealthFlashThreshold;
    public float LowHealthFlashTime;
    public string OnHitSFX = null;
    public string OnReflectSFX = null;
    public bool UseExplicitRenderers = false;
    public SpriteRenderer[] ExplicitRendererSet = null;
    public GameObject RessurectionSpawn = null;
    public bool IsDead = false;
    public bool ConsumeAllBullets = false;

    private Actor _actor = null;
    public bool Invincible = false;
    private bool _flashing = false;
    private float _sinceLastFlash = 0;

    public int CurrentHP { get; private set; }

    /// <summary>
    /// Max HP comes from GetMaxHP, so relics that raise it lower this percentage at equal
    /// CurrentHP.
    /// </summary>
    public float GetHPPercentage() {
      return (float)CurrentHP / GetMaxHP();
    }

    /// <summary>
    /// Multiplies base HP by each matching relic and truncates: HP 100 with a 1.5 relic gives 150,
    /// and with 1.333 gives 133.
    /// </summary>
    public int GetMaxHP() {
      float maxHP = HP;
      if (_actor != null && _actor.ActiveRelics != null) {
        for (int i = 0; i < _actor.ActiveRelics.Count; i++) {
          RelicInstance r = _actor.ActiveRelics[i];
          if (r != null && r.AppliesToPlayerStat(EffectStatOptions.MaxHP)) {
            maxHP *= r.GetEffectForCurrentLevel().Change;
          }
        }
      }

      return (int)maxHP;
    }

    /// <summary>
    /// CurrentHP at the last NetSerialize; HasData compares against it so unchanged health is not
    /// resent.
    /// </summary>
    private int _lastHP;
    /// <summary>
    /// Newest accepted network timestamp, so older packets cannot overwrite newer health.
    /// </summary>
    private long _lastTimestamp = 0;
    private bool _inTemporaryInvincibility = false;
    private float _invincibilityTimeRemaining;
    private float _flashTimeRemaining;

    private Color _lastColor = Color.clear;
    private readonly Color _invincibleFlash = new Color(1f, 1f, 1f, 0.5f);

    /// <summary>
    /// Countdown to the next blink during temporary invincibility, in 0.2 s steps.
    /// </summary>
    private float _colorSwapTime;

    public override void Awake() {
      base.Awake();
      _actor = GetComponent<Actor>();
    }

    private void Start() {
      // Max HP is read in Start, after Awake has found the Actor, so relic multipliers present by
      // then count.
      CurrentHP = GetMaxHP();
    }

    public override void TakeGenericHit(Actor hitBy, int damage) {
      if (IsDead || Invincible) { return; }
      if (NetworkManager.IsServer || !NetworkManager.IsNetworkedGame) {
        TakeDamage(new HitData(hitBy.gameObject, hitBy.transform.position, damage, 0f));
      }
      else {
        ShowFakeHit();
      }
    }

    public override void TakeMeleeHit(Actor hitBy, int damage, float knockback) {
      if (IsDead || Invincible) { return; }
      if (NetworkManager.IsServer || !NetworkManager.IsNetworkedGame) {
        TakeDamage(new HitData(hitBy.gameObject, hitBy.transform.position, damage, knockback));
      }
      else {
        ShowFakeHit();
      }
    }

    /// <summary>
    /// While invincible, the bullet bounces off and DieIfNeeded is skipped; otherwise the bullet is
    /// handled on every peer, including clients that only fake the hit.
    /// </summary>
    public override void TakeRangedHit(Bullet b, int damage) {
      if (IsDead) { return; }
      if (Invincible) {
        b.DoBounce(GetComponent<Collider>());
        return;
      }
      if (NetworkManager.IsServer || !NetworkManager.IsNetworkedGame) {
        TakeDamage(new HitData(b.ShotBy, b.transform.position, damage, b.Knockback));
      }
      else {
        ShowFakeHit();
      }

      b.DieIfNeeded(ConsumeAllBullets);
    }

    public void ShowFakeHit() {
      Flash(ColorToHex(FlashColor), FlashTime, true);
      SendMessage("OnFalseHit");
    }

    public override void TakeDamage(HitData data) {
      if (IsDead || Invincible) { return; }

      if (NetworkManager.IsServer || !NetworkManager.IsNetworkedGame) {
        float armor = 1f;
        if (_actor != null) {
          armor = _actor.GetModifiedStat(armor, EffectStatOptions.Armor);
        }
        // Mathf.RoundToInt rounds halves to even: damage 7 with armor 2 gives 3.5, so 4.
        int dam = Mathf.RoundToInt(data.Damage / armor);

        // HP may go below zero here; the UpdateHealth path clamps it to 0..max.
        CurrentHP -= dam;
        CallUpdateHealth();

        Player killedBy = null;
        if (data.Attacker != null) {
          killedBy = data.Attacker.GetComponent<Player>();
        }

        // With SpecialHandling set, zero HP never triggers death here and the hit branch runs
        // instead.
        if (!SpecialHandling && CurrentHP <= 0) {
          CallDie();
          // Kill and hit credit only happen when the attacker has a Player component and this
          // object is tagged "enemy".
          if (killedBy != null && BetterTags.MonoBehaviourExtensions.HasTag(this.gameObject, "enemy")) {
            Enemy killedEnemy = gameObject.GetComponent<Enemy>();
            if (killedEnemy != null) {
              killedEnemy.NotifyNearbyEnemies(killedBy);
            }
            killedBy.CallRegisterKill();
          }
        }
        else {
          CallFlash(FlashColor, FlashTime, true);
          if (killedBy != null && this.gameObject.HasTag("enemy")) {
            killedBy.CallRegisterHit();
          }
          SendMessage("OnHit", data);
        }
      }
    }

    private void ReflectBullet(Bullet b) {
      if (!string.IsNullOrEmpty(OnReflectSFX)) {
        Auditory.SoundEffect eff = Catalog<Auditory.SoundEffect>.GetEntryByName(OnReflectSFX);
        if (eff != null) {
          eff.PlayAtPosition(transform.position, 1);
        }
      }
      float zRot = b.transform.rotation.eulerAngles.z;
      zRot = (zRot + 180) % 360;
      b.transform.rotation = Quaternion.Euler(0f, 0f, zRot);
    }

    public void CallDie() {
      if (NetworkManager.IsNetworkedGame && !NetworkObj.IsMine) {
        Rpc("DestroyableDie", NetworkObj.OwnerId);
      }
      else {
        DestroyableDie();
      }
    }

    [ServerRpc]
    private void DestroyableDie() {
      // Guards against a second death; only the responsible peer marks the object dead and sends
      // Die.
      if (IsDead) { return; }
      if (NetworkManager.ResponsibleForObject(this.NetworkObj)) {
        IsDead = true;
        SendMessage("Die");
      }
    }

    public void CallUpdateHealth() {
      if (NetworkManager.IsNetworkedGame) {
        Rpc("UpdateHealth", SendOptions.All, CurrentHP);
      }
      else {
        UpdateHealth(CurrentHP);
      }
    }

    [ServerRpc]
    private void UpdateHealth(int health) {
      CurrentHP = Mathf.Clamp(health, 0, GetMaxHP());
    }

    public void CallFlash(Color flashColor, float time, bool useSound) {
      if (NetworkManager.IsNetworkedGame) {
        Rpc("Flash", SendOptions.All, ColorToHex(flashColor), time, useSound);
      }
      else {
        Flash(ColorToHex(flashColor), time, useSound);
      }
    }


    /// <summary>
    /// Each call adds the frame delta and subtracts the interval, keeping a steady cadence while HP
    /// stays at or under the threshold.
    /// </summary>
    public void FlashIfNeeded() {
      if (ShouldFlashOnLowHealth && !_actor.IsDead) {
        float hp = (float)CurrentHP / GetMaxHP();
        if (hp <= LowHealthFlashThreshold) {
          _sinceLastFlash += Time.deltaTime;
          if (_sinceLastFlash >= LowHealthFlashInterval) {
            _sinceLastFlash -= LowHealthFlashInterval;
            Flash(ColorToHex(FlashColor), LowHealthFlashTime, false);
          }
        }
      }
    }

    /// <summary>
    /// Alpha goes in the lowest byte, then red, green and blue in the highest byte: opaque pure red
    /// becomes 0x0000FFFF.
    /// </summary>
    private int ColorToHex(Color c) {
      int hex = (int)(255 * c.a);
      hex |= ((int)(255 * c.r)) << 8;
      hex |= ((int)(255 * c.g)) << 16;
      hex |= ((int)(255 * c.b)) << 24;
      return hex;
    }

    /// <summary>
    /// Inverse of ColorToHex; each channel comes back in 1/255 steps.
    /// </summary>
    private Color HexToColor(int h) {
      Color c;
      c.a = ((h & 0xFF)) / 255f;
      c.r = ((h & 0xFF00) >> 8) / 255f;
      c.g = ((h & 0xFF0000) >> 16) / 255f;
      c.b = ((h & 0xFF000000) >> 24) / 255f;
      return c;
    }

    private void PlayHitSFX() {
      if (!string.IsNullOrEmpty(OnHitSFX)) {
        Auditory.SoundEffect eff = Catalog<Auditory.SoundEffect>.GetEntryByName(OnHitSFX);
        if (eff != null) {
          eff.PlayAtPosition(transform.position, 1);
        }
      }
    }

    [UncheckedRpc]
    private void Flash(int col, float time, bool useSound) {
      _flashing = true;
      _flashTimeRemaining = time;
      SetColor(HexToColor(col));
      if (useSound) {
        PlayHitSFX();
      }
    }

    private void SetColor(Color col) {
      // Renderers with nothing assigned are skipped, and an empty explicit set leaves colors
      // unchanged.
      SpriteRenderer[] renderers = GetRenderers();
      if (renderers == null) { return; }
      for (int i = renderers.Length - 1; i >= 0; i--) {
        SpriteRenderer r = renderers[i];
        if (r == null) { continue; }
        r.material.SetColor("_FlashColor", col);
      }
    }

    private SpriteRenderer[] GetRenderers() {
      if (UseExplicitRenderers) {
        return ExplicitRendererSet;
      }
      return GetComponentsInChildren<SpriteRenderer>();
    }

    public void CallAddHealth(int amt) {
      if (NetworkManager.IsNetworkedGame) {
        Rpc("AddHealth", SendOptions.All, amt);
      }
      else {
        AddHealth(amt);
      }
    }

    [UncheckedRpc]
    public void AddHealth(int amt) {
      CurrentHP += amt;
      CurrentHP = Mathf.Clamp(CurrentHP, 0, GetMaxHP());
    }

    public void CallRespawn(int health, bool spawnOnRessurect = true) {
      if (NetworkManager.IsNetworkedGame) {
        Rpc("Respawn", SendOptions.All, health, spawnOnRessurect);
      }
      else {
        Respawn(health, spawnOnRessurect);
      }
    }

    [UncheckedRpc]
    public void Respawn(int health, bool spawnOnRessurect) {
      if (spawnOnRessurect && RessurectionSpawn != null) {
        GameObject spawned = Instantiate(RessurectionSpawn, transform.position, Quaternion.identity);
        spawned.layer = gameObject.layer;
        Explosion ex = spawned.GetComponent<Explosion>();
        ex.ShotBy = _actor;
      }
      // Zero means full health at the current max HP.
      if (health == 0) {
        health = GetMaxHP();
      }

      CurrentHP = health;
      // Every respawn grants 3 seconds of invincibility before IsDead is cleared.
      SetTemporaryInvincibility(3f);
      IsDead = false;
    }

    public void CallSetTemporaryInvincibility(float duration) {
      if (NetworkManager.IsNetworkedGame) {
        Rpc("SetTemporaryInvincibility", SendOptions.All, duration);
      }
      else {
        SetTemporaryInvincibility(duration);
      }
    }

    [UncheckedRpc]
    protected void SetTemporaryInvincibility(float duration) {
      _invincibilityTimeRemaining = duration;
      _inTemporaryInvincibility = true;
      Invincible = true;
      _flashing = true;
    }

    public void SetHealthExplicitly(int amount) {
      HP = amount;
      CurrentHP = amount;
    }

    public override bool HasData() {
      return !(_lastHP == CurrentHP);
    }

    public override void NetSerialize(System.IO.BinaryWriter writer) {
      base.NetSerialize(writer);
      writer.Write(CurrentHP);
      _lastHP = CurrentHP;
    }

    /// <summary>
    /// The int is read before the timestamp check so the reader stays aligned even when the packet
    /// is stale.
    /// </summary>
    public override void NetDeserialize(System.IO.BinaryReader reader, long timestamp) {
      base.NetDeserialize(reader, timestamp);
      int health = reader.ReadInt32();
      if (timestamp < _lastTimestamp) { return; }
      CurrentHP = health;
      _lastTimestamp = timestamp;
    }

    private void Update() {
      UpdateTemporaryInvincibility();
      UpdateFlashing();
    }

    private void UpdateFlashing() {
      if (_flashing) {
        _flashTimeRemaining -= Time.deltaTime;
        if (_flashTimeRemaining <= 0) {
          _flashing = false;
          SetColor(Color.clear);
        }
      }
    }

    /// <summary>
    /// The first frame blinks at once because the swap timer starts at 0; it alternates
    /// half-transparent white and clear every 0.2 s, then resets everything when time runs out.
    /// </summary>
    private void UpdateTemporaryInvincibility() {
      if (_inTemporaryInvincibility) {
        _invincibilityTimeRemaining -= Time.deltaTime;
        _colorSwapTime -= Time.deltaTime;
        if (_colorSwapTime <= 0) {
          _colorSwapTime += 0.2f;
          _lastColor = _lastColor == _invincibleFlash ? Color.clear : _invincibleFlash;
          SetColor(_lastColor);
        }
        if (_invincibilityTimeRemaining <= 0) {
          _invincibilityTimeRemaining = 0;
          _inTemporaryInvincibility = false;
          Invincible = false;
          SetColor(Color.clear);
          _colorSwapTime = 0;
          _lastColor = Color.clear;
        }
      }
    }
  }
}
