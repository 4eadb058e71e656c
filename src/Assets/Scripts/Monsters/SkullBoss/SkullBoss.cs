/*
 * Multi-phase boss driven by its own BossState machine. It waits until a target appears, then
 * alternates between Idle, where it moves toward the target, and an attack. Each attack is picked
 * by weight from the stage settings that match the boss's current health fraction. Each attack (a
 * full-turn laser sweep, a burst of orbs, or a spinning ring of skulls) runs as a coroutine that
 * returns the boss to Idle. Per-state flags stop a coroutine from starting twice. Effects everyone
 * must see go through Call* wrappers, which send an RPC to all peers in networked games and call
 * the method directly otherwise.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BetterTags;

using Alsatix.Networking;
using Auditory;

namespace Alsatix.Monocles
{
  public class SkullBoss : Enemy
  {
    public enum BossState
    {
      Waiting,
      Idle,
      Floating,
      ShootingLaser,
      ShootingOrbs,
      SpinningShield,
    }
    BossState _bossState;
    public AudioClip BossMusic;
    Vector3 _center;
    /// <summary>
    /// _firedOrbs, _firingLaser and _shieldStarted are cleared by ChangeState on entering their
    /// attack and set on the first update, so each attack's coroutine starts once per entry.
    /// </summary>
    bool _firedOrbs;
    bool _firingLaser;
    float _idleTime;
    public BossLaser Laser;
    public float LaserRotationRate;
    public string LaughSFX;
    public float MaxIdleTime;
    public GameObject OrbPrefab;
    public List<BossStageSettings> Settings;
    bool _shieldStarted;
    public GameObject ShieldRoot;
    public GameObject SkullclopsPrefab;
    public float SkullShieldRotationRate;
    /// <summary>
    /// Holds the skulls of the latest shield, even after they are detached, so that OnDeath can
    /// kill any that are still alive.
    /// </summary>
    readonly List<Skullclops> _skulls = new List<Skullclops>();
    public ActorTrailEffect TrailEffect;

    protected override void Start()
    {
      base.Start();

      // The spawn position is the point the shield attack returns to.
      _center = transform.position;

      foreach (BossStageSettings settings in Settings)
      {
        // Each stage caches its weight total here, which GetAttack relies on.
        settings.Init();
      }

      ChangeState(BossState.Waiting);
    }

    protected override void UpdateForState()
    {
      switch (_bossState)
      {
        case BossState.Waiting:
          FreezeMovement();
          UpdateForWaiting();
          break;

        case BossState.Idle:
          _rigidbody.Sleep();
          UpdateForIdle();
          break;

        case BossState.ShootingLaser:
          UpdateForLaser();
          break;

        case BossState.ShootingOrbs:
          UpdateForOrbs();
          break;

        case BossState.SpinningShield:
          UpdateForShield();
          break;

        default:
          break;
      }
    }

    /// <summary>
    /// Speed comes from the stage for the current health, so the boss changes pace as it takes
    /// damage.
    /// </summary>
    public override float GetSpeed()
    {
      return GetSettings().Speed;
    }

    void ChangeState(BossState newState)
    {
      switch (newState)
      {
        case BossState.Idle:
          CallChangeAnimation("idle", false);
          _idleTime = 0.0f;
          break;

        case BossState.ShootingLaser:
          CallChangeAnimation("laser", false);
          _firingLaser = false;
          break;

        case BossState.ShootingOrbs:
          CallChangeAnimation("idle", false);
          _firedOrbs = false;
          break;

        case BossState.SpinningShield:
          CallChangeAnimation("idle", false);
          _shieldStarted = false;
          break;
      }
      _bossState = newState;
    }

    BossStageSettings GetSettings()
    {
      Destroyable dest = GetComponent<Destroyable>();
      // Health fraction, for example 300 of 1000 HP gives 0.3. The first stage whose
      // HealthPercRange contains it wins, so overlapping ranges resolve in list order. If no range
      // contains it, the result is null.
      float perc = (float)dest.CurrentHP / dest.GetMaxHP();
      foreach (BossStageSettings settings in Settings)
      {
        if (settings.IsValidForHealth(perc))
        {
          return settings;
        }
      }

      return null;
    }

    void SelectNewAttack()
    {
      BossStageSettings settings = GetSettings();
      BossState nextState = settings.GetAttack();
      ChangeState(nextState);
    }

    void UpdateForWaiting()
    {
      LookForTarget();

      if (_target != null)
      {
        // Once a target is found, the boss starts its music, shows the health bar, laughs and
        // begins the idle/attack cycle. Only Start ever sets Waiting, so this runs once.
        CallChangeMusic(true);
        CallShowHealthBar();
        CallPlayLaugh();
        ChangeState(BossState.Idle);
      }
    }

    void CallShowHealthBar()
    {
      if (NetworkManager.IsNetworkedGame)
      {
        // In a networked game every peer runs ShowHealthBar through the RPC. The music, laugh and
        // laser wrappers follow the same pattern.
        Rpc("ShowHealthBar", SendOptions.All);
      }
      else
      {
        ShowHealthBar();
      }
    }

    [ServerRpc]
    void ShowHealthBar()
    {
      // Binds the tagged boss health bar to this boss's Destroyable.
      GameObject go = TagSystem.GameObjectForTag("boss_health_bar");
      BossHealthBar bar = go.GetComponent<BossHealthBar>();
      bar.SetTracking(gameObject.GetComponent<Destroyable>());
    }

    void CallChangeMusic(bool useBossMusic)
    {
      if (NetworkManager.IsNetworkedGame)
      {
        Rpc("ChangeMusic", SendOptions.All, useBossMusic);
      }
      else
      {
        ChangeMusic(useBossMusic);
      }
    }

    [ServerRpc]
    void ChangeMusic(bool useBoss)
    {
      if (useBoss)
      {
        MusicPlayer player = FindObjectOfType<MusicPlayer>();
        player.PlayMusic(BossMusic);
      }
      else
      {
        MusicPlayer player = FindObjectOfType<MusicPlayer>();
        player.PlayPreviousTrack();
      }
    }

    void CallPlayLaugh()
    {
      if (NetworkManager.IsNetworkedGame)
      {
        Rpc("PlayLaugh", SendOptions.All);
      }
      else
      {
        PlayLaugh();
      }
    }

    [ServerRpc]
    void PlayLaugh()
    {
      SoundEffect sfx = Catalog<SoundEffect>.GetEntryByName(LaughSFX);
      sfx.Play(GetComponent<AudioSource>());
    }

    void CallShowTrail(bool val)
    {
      if (NetworkManager.IsNetworkedGame)
      {
        Rpc("ShowTrail", SendOptions.All, val);
      }
      else
      {
        ShowTrail(val);
      }
    }

    [ServerRpc]
    void ShowTrail(bool val)
    {
      TrailEffect.SetVisible(val);
    }

    void UpdateForIdle()
    {
      // Make sure we're still facing the player, because that's mean.
      _direction = Vector3.zero;
      // _direction is cleared first, so with no target the boss stays still. The idle timer also
      // advances only while a target exists.
      LookForTarget();

      if (_target == null)
      {
        return;
      }
      HandleMovement();

      _idleTime += Time.deltaTime;
      // IdleTime is read from the current health stage every frame, so damage taken mid-idle can
      // shorten or lengthen the wait.
      if (_idleTime >= GetSettings().IdleTime)
      {
        _idleTime = 0.0f;

        SelectNewAttack();
      }
    }

    void UpdateForLaser()
    {
      FreezeMovement();
      _direction = Vector3.zero;

      if (!_firingLaser)
      {
        _firingLaser = true;

        // The flag allows one sweep per entry into ShootingLaser. EndLaser returns the boss to
        // Idle.
        CallFireLaser();
      }
    }

    void CallFireLaser()
    {
      // The start angle is drawn once and passed to every peer, so all of them sweep from the same
      // angle.
      float offset = Random.Range(0.0f, 360.0f);
      if (NetworkManager.IsNetworkedGame)
      {
        Rpc("FireLaser", SendOptions.All, offset);
      }
      else
      {
        StartCoroutine(FireLaser(offset));
      }
    }

    [ServerRpc]
    IEnumerator FireLaser(float initialAngle)
    {
      // Start rotating
      float rotAmount = 0.0f;
      yield return StartCoroutine(StartLaser(initialAngle + rotAmount));

      // Rotate a full 360 degrees
      while (rotAmount < 360.0f)
      {
        rotAmount += GetSettings().LaserRotationRate * Time.deltaTime;

        UpdateLaser(initialAngle + rotAmount);

        yield return null;
      }
      yield return StartCoroutine(EndLaser(initialAngle + rotAmount));
    }

    void UpdateLaser(float angle)
    {
      // Just keep rotating at static rate...
      Laser.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, angle);

      RaycastHit hit;
      // Casts along the beam against the layer given by ToWallMask. A hit within 40 units cuts the
      // beam off at the hit; otherwise it is drawn 50 units long.
      if (Physics.Raycast(Laser.transform.position, Laser.transform.right, out hit, 40.0f, ToWallMask(gameObject.layer)))
      {
        // Set length so it stops on hit.
        Laser.SetLength(hit.distance);
      }
      else
      {
        Laser.SetLength(50.0f);
      }
    }

    int ToWallMask(int layer)
    {
      // One bit, five layers above the given one. For example, layer 8 gives 1<<13.
      return 1 << (layer + 5);
    }

    IEnumerator StartLaser(float angle)
    {
      Laser.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, angle);

      yield return StartCoroutine(Laser.StartLaser());
    }

    IEnumerator EndLaser(float angle)
    {
      yield return StartCoroutine(Laser.EndLaser());

      ChangeState(BossState.Idle);
    }

    void UpdateForOrbs()
    {
      FreezeMovement();
      _direction = Vector3.zero;

      if (!_firedOrbs)
      {
        _firedOrbs = true;

        // Make sure it isn't called more than once when we're doing multiple updates.
        StartCoroutine(CreateOrbs());
      }

      // Make sure we're still facing the player, because that's mean.
      LookForTarget();

      if (_target != null)
      {
        HandleMovement();
      }
    }

    IEnumerator CreateOrbs()
    {
      // Works on a copy of the players with the dead removed. Iterating backwards keeps RemoveAt
      // from skipping entries.
      List<GameObject> players = new List<GameObject>(TagSystem.AllGameObjectsForTag("player"));
      for (int ii = players.Count - 1; ii >= 0; ii--)
      {
        Player p = players[ii].GetComponent<Player>();
        if (p.IsDead)
        {
          players.RemoveAt(ii);
        }
      }

      // Create a number of orbs per player and some extra.
      int count = players.Count + GetSettings().OrbSpawnCount;
      // For example, 2 live players and an OrbSpawnCount of 3 spawn 5 orbs.
      for (int ii = 0; ii < count; ii++)
      {
        // Each orb starts at a random point on a 2.5-unit circle around the boss and is then
        // knocked away from the boss's position.
        Vector3 offset = (Vector3)(Random.insideUnitCircle.normalized * 2.5f);
        Vector3 pos = transform.position + offset;
        GameObject go = null;
        if (NetworkManager.IsNetworkedGame)
        {
          go = NetworkManager.Instantiate(OrbPrefab, pos, Quaternion.identity, Vector3.one);
        }
        else
        {
          go = Instantiate(OrbPrefab, pos, Quaternion.identity);
        }
        SkullBossOrb orb = go.GetComponent<SkullBossOrb>();
        orb.CallSetLayerRecursively(gameObject.layer);
        // Orbs are moved into this layer's zone enemy group instead of staying under the boss.
        orb.CallSetParent(Zone.ToTag(gameObject.layer) + "_enemies");

        // Give orb its initial shove.
        orb.CallKnockback(transform.position, 48.0f);

        // Modify orb difficulty based on current difficulty. Needs to be done after knockback as it may change the movement speed.
        orb.CallModifyDifficulty(PersistentGameInfo.Instance.LoopCount);

        // Each orb picks its target at random, so one player can draw several. With no live
        // players, orbs get no target.
        if (players.Count > 0)
        {
          GameObject player = players[Random.Range(0, players.Count)];
          orb.SetTarget(player.GetComponent<Player>());
        }
      }
      yield return new WaitForSeconds(0.5f);
      ChangeState(BossState.Idle);
    }

    void UpdateForShield()
    {
      FreezeMovement();

      if (_shieldStarted)
      {
        return;
      }
      // Set before the coroutine starts, so it runs once per SpinningShield entry.
      _shieldStarted = true;

      StartCoroutine(StartShield());
    }

    IEnumerator StartShield()
    {
      // The list is reused, and clearing it drops the previous shield's skulls, so OnDeath only
      // reaches the latest shield.
      _skulls.Clear();
      // Return to the origin
      yield return StartCoroutine(ReturnToCenter());

      // Create shield
      yield return StartCoroutine(CreateShield(_skulls));

      yield return StartCoroutine(SpinShield(_skulls));

      DetachShield(_skulls);

      ChangeState(BossState.Idle);
    }

    IEnumerator ReturnToCenter()
    {
      Vector3 pos = transform.position;
      float dist = (pos - _center).magnitude;
      // Moves at 8 units per second; for example, 4 units away takes 0.5 s. When the boss is
      // already at the center, the duration is 0 and the loop is skipped.
      float duration = dist / 8.0f;

      float time = 0.0f;
      while (time < duration)
      {
        time += Time.deltaTime;
        float perc = Mathf.Clamp(time / duration, 0.0f, 1.0f);
        _direction = _center - pos;
        // Lerps from the start position captured above rather than the current one, so the motion
        // is linear in time.
        transform.position = Vector3.Lerp(pos, _center, perc);

        yield return null;
      }
    }

    IEnumerator CreateShield(List<Skullclops> skulls)
    {
      CallPlayLaugh();

      List<GameObject> players = new List<GameObject>(TagSystem.AllGameObjectsForTag("player"));
      // Two skulls for every tagged player, dead or alive, plus the stage's base count. For
      // example, base 6 with 3 players gives 12 skulls, spaced 30 degrees apart on a 5-unit
      // circle.
      int count = GetSettings().SkullShieldCount + players.Count * 2;

      float angleAmount = 360.0f / count;
      angleAmount *= Mathf.Deg2Rad;

      List<Vector3> destinations = new List<Vector3>();

      for (int ii = 0; ii < count; ii++)
      {
        float angle = angleAmount * ii;
        Vector3 dest = new Vector3(5.0f * Mathf.Cos(angle), 5.0f * Mathf.Sin(angle), 0.0f);

        destinations.Add(dest);

        // Each skull spawns at the shield root, is parented to it by CreateSkull, and is then
        // placed at its local origin before expanding outward.
        Skullclops skull = CreateSkull(ShieldRoot.transform.position, players.Count);
        skull.transform.localPosition = Vector3.zero;
        skulls.Add(skull);
      }

      // Disable collisions between shielders so they don't explode.
      foreach (Skullclops skull in skulls)
      {
        foreach (Skullclops otherSkull in skulls)
        {
          if (skull != otherSkull)
          {
            Physics.IgnoreCollision(skull.GetComponent<Collider>(), otherSkull.GetComponent<Collider>());
          }
        }
      }

      // Disable collisions while being animated (they may shoot at other people causing death a few times)
      foreach (Skullclops skull in skulls)
      {
        skull.CallSetCollisionState(false);
      }

      float time = 0.0f;
      float expandTime = 1.0f;
      while (time < expandTime)
      {
        time += Time.deltaTime;

        // Over one second, each skull moves from the center to its slot on the ring while facing
        // outward.
        for (int ii = 0; ii < count; ii++)
        {
          float perc = Mathf.Clamp(time / expandTime, 0.0f, 1.0f);

          skulls[ii].SetDirection(destinations[ii].normalized);
          skulls[ii].transform.localPosition = Vector3.Lerp(Vector3.zero, destinations[ii], perc);
        }

        yield return null;
      }

      // Enable collisions again so they can be destroyed and hurt the boss.
      yield return new WaitForSeconds(0.5f);
      foreach (Skullclops skull in skulls)
      {
        // Facing is cleared before collisions are switched back on.
        skull.SetDirection(Vector3.zero);
      }
      foreach (Skullclops skull in skulls)
      {
        skull.CallSetCollisionState(true);
      }
    }

    Skullclops CreateSkull(Vector3 pos, int playerCount)
    {
      GameObject skullObj;
      if (NetworkManager.IsNetworkedGame)
      {
        skullObj = NetworkManager.Instantiate(SkullclopsPrefab, pos, Quaternion.identity, Vector3.one);
      }
      else
      {
        skullObj = Instantiate(SkullclopsPrefab, pos, Quaternion.identity);
      }
      Skullclops skull = skullObj.GetComponent<Skullclops>();
      // The skull stays under control while it is part of the shield. DetachShield releases it.
      skull.SetUnderControl(true);
      skull.CallSetParent("shield_root");
      skull.CallSetLayerRecursively(gameObject.layer);
      skull.CallModifyDifficulty(PersistentGameInfo.Instance.LoopCount);

      return skull;
    }

    IEnumerator SpinShield(List<Skullclops> skulls)
    {
      float time = 0.0f;
      float angle = 0.0f;
      // Spin time is re-read every frame from the current stage. The ring turns by rotating
      // ShieldRoot, and each skull's world rotation is reset so the skulls stay upright.
      while (time < GetSettings().SkullShieldSpinTime)
      {
        time += Time.deltaTime;

        angle += SkullShieldRotationRate * Time.deltaTime;

        ShieldRoot.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, angle);
        bool hasSkullRemaining = false;
        foreach (Skullclops skull in skulls)
        {
          // Destroyed skulls compare equal to null, so the spin ends early once every skull is
          // gone.
          if (skull == null)
          {
            continue;
          }
          hasSkullRemaining = true;
          skull.transform.rotation = Quaternion.identity;
        }
        if (!hasSkullRemaining)
        {
          yield break;
        }

        yield return null;
      }
    }

    void DetachShield(List<Skullclops> skulls)
    {
      foreach (Skullclops skull in skulls)
      {
        if (skull == null)
        {
          continue;
        }

        // Surviving skulls rejoin the zone enemy group and are released to act on their own.
        skull.CallSetParent(Zone.ToTag(gameObject.layer) + "_enemies");
        skull.SetUnderControl(false);
      }
    }

    protected void HandleMovement()
    {
      if (IsDead)
      {
        return;
      }

      // Only Idle and ShootingOrbs move toward the target. Every other state stays in place.
      switch (_bossState)
      {
        case BossState.Idle:
        case BossState.ShootingOrbs:
          if (_target != null)
          {
            _direction = _target.transform.position - transform.position;
            _direction.Normalize();

            // Transform our position.
            UpdatePosition(_direction, GetSpeed());

            // Rotate towards our target.
            UpdateFacing(_direction.x, _direction.y);
            UpdateAnimation(_direction);
          }
          break;

        default:
          break;
      }
    }

    protected override void OnDeath()
    {
      // Kills any shield skulls still alive before the base death handling, then goes back to the
      // previous music track.
      foreach (Skullclops skull in _skulls)
      {
        if (skull != null)
        {
          skull.GetComponent<Destroyable>().CallDie();
        }
      }

      base.OnDeath();

      CallChangeMusic(false);
    }
  }
}
