/*
 * Abstract base for moving sprite characters. Awake caches sibling components and builds an
 * optional occlusion overlay. Start makes the rigidbody kinematic on peers not responsible for the
 * object, so only the responsible peer moves it by setting velocity. Speed, knockback time and
 * regeneration are scaled by relic effects, and speed also by status effects. Each Call* method
 * either sends an RPC or runs its target locally. Every frame, Update runs the subclass hook
 * UpdateFromCaller and then copies the sprite onto the occlusion overlay.
 */
using UnityEngine;
using System.Collections.Generic;
using Alsatix.Networking;
using System;
using Mapgen.Common;
using BetterTags;

namespace Alsatix.Monocles {
  public abstract class Actor : MonocleBehavior, IUpdateable {
    public float Speed;
    public bool UseOcclusionRenderer = false;
    public Material OcclusionMaterial = null;
    protected SpriteRenderer OcclusionRenderer = null;
    public SpriteRenderer Renderer = null;
    public bool ShouldFlip;
    public bool BackFacing = false;
    public bool ShouldSpawnDirectionIndicator = false;
    public Sprite DirectionIndicatorSprite = null;
    public bool CanKnockback = false;
    public float KnockbackDistance;
    public float KnockbackTime;
    /// <summary>
    /// Not read anywhere in this class.
    /// </summary>
    public long MaxPositionPredictionTime;

    protected ActorAnimator _actorAnimator = null;
    protected Destroyable _destroyable = null;
    protected Collider _collider = null;
    protected Rigidbody _rigidbody = null;

    protected bool _flashing = false;
    protected List<StatusEffect> _activeEffects = new List<StatusEffect>();
    protected Vector3 _direction;

    /// <summary>
    /// Starts null and is created empty in Start if nothing assigned it earlier; GetModifiedStat
    /// treats null as "no relics".
    /// </summary>
    [NonSerialized] [HideInInspector] public List<RelicInstance> ActiveRelics = null;

    protected Vector3 _knockbackDirection;
    protected float _knockbackForce;
    protected float _knockbackTime;
    protected float _sinceKnockbackStarted;
    protected float _timeSinceHealthRegen = 0;
    /// <summary>
    /// Last authoritative position: JumpToPosition sets it, and GetPredictedPosition extrapolates
    /// from it.
    /// </summary>
    protected Vector3 _correctPos;
    protected ActorState _state;
    /// <summary>
    /// _timeDiff is in milliseconds; GetTimeDiffAsFloat converts it to seconds.
    /// </summary>
    protected long _lastTime, _timeDiff;
    /// <summary>
    /// Zero means "not computed yet", so a missing or zero-height sprite is looked up again on
    /// every call.
    /// </summary>
    private float _cachedSpriteHeightExtent = 0;
    public bool IsDead {
      get { return _state == ActorState.Dead || _state == ActorState.Respawning; }
    }
    public ActorState CurrentState {
      get { return _state; }
    }

    public virtual void UpdateFromCaller() { }
    protected virtual void OnAnimationChange(string newAnimation) { }
    protected virtual void OnKnockbackComplete() { }
    public virtual void PopulateMaterial() { }
    public virtual void ProcessEvent(string evt) { }

    public static int CalculateSortOrder(Map m, float y) {
      return CalculateSortOrder(m.Height, y);
    }

    /// <summary>
    /// Lower y gives a higher order, drawing the actor in front; mapHeight 50 and y 12.34 give 5000
    /// - 1234 + 1 = 3767.
    /// </summary>
    public static int CalculateSortOrder(int mapHeight, float y) {
      return (mapHeight * 100) - (Mathf.RoundToInt(y * 100f)) + 1;
    }

    public override void Awake() {
      base.Awake();
      _rigidbody = GetComponent<Rigidbody>();
      _destroyable = GetComponent<Destroyable>();
      _actorAnimator = GetComponent<ActorAnimator>();
      _collider = GetComponent<Collider>();
      // Needs Renderer assigned before Awake, because the overlay is parented under its transform.
      CreateOcclusion();
    }

    public Collider GetCollider() {
      return _collider;
    }

    public float GetSpriteHeightExtent() {
      if (_cachedSpriteHeightExtent == 0) {
        Sprite sprite = Renderer.sprite;
        if (sprite != null) {
          _cachedSpriteHeightExtent = sprite.bounds.extents.y;
        }
      }
      return _cachedSpriteHeightExtent;
    }

    /// <summary>
    /// The overlay is a child with identity local transform, so it sits exactly on the main sprite;
    /// UpdateOcclusion then keeps its sprite and order in step each frame.
    /// </summary>
    private void CreateOcclusion() {
      if (!UseOcclusionRenderer) { return; }
      GameObject go = new GameObject("occlusion");
      go.transform.SetParent(Renderer.transform);
      go.transform.localPosition = Vector3.zero;
      go.transform.localRotation = Quaternion.identity;
      go.transform.localScale = Vector3.one;
      OcclusionRenderer = go.AddComponent<SpriteRenderer>();
      OcclusionRenderer.material = OcclusionMaterial;
      OcclusionRenderer.sortingLayerName = "Effects";
    }

    public Destroyable GetDestroyable() {
      return _destroyable;
    }

    public void SetInvincible(bool val) {
      Destroyable dest = GetComponent<Destroyable>();
      dest.Invincible = val;
    }

    /// <summary>
    /// Multiplies the base by each matching relic's Change, e.g. base 5 with relics 1.2 and 0.5
    /// gives 3.0; null entries are skipped.
    /// </summary>
    public virtual float GetModifiedStat(float baseVal, EffectStatOptions option) {
      if (ActiveRelics == null) { return baseVal; }
      float modified = baseVal;
      for (int i = 0; i < ActiveRelics.Count; i++) {
        RelicInstance r = ActiveRelics[i];
        if (r != null && r.AppliesToPlayerStat(option)) {
          modified *= r.GetEffectForCurrentLevel().Change;
        }
      }

      return modified;
    }

    /// <summary>
    /// Returns seconds per health point, the reciprocal of the summed Change: a sum of 0.5 gives 2
    /// seconds; a zero sum returns 0, meaning no regeneration.
    /// </summary>
    public float GetHealthRegenRate() {
      float rateSum = 0f;
      for (int i = 0; i < ActiveRelics.Count; i++) {
        RelicInstance r = ActiveRelics[i];
        if (r != null && r.AppliesToPlayerStat(EffectStatOptions.HealthRegen)) {
          rateSum += r.GetEffectForCurrentLevel().Change;
        }
      }

      if (rateSum == 0f) { return 0; }
      return 1f / rateSum;
    }

    public float GetKnockbackModifier() {
      return GetModifiedStat(1f, EffectStatOptions.Knockback);
    }

    /// <summary>
    /// Carries the leftover time between frames, so no fraction is lost: rate 0.25 with 0.6 s
    /// accumulated adds 2 HP and keeps 0.1 s; AddHealth clamps to max HP.
    /// </summary>
    protected void UpdateHealthRegen() {
      float regenRate = GetHealthRegenRate();
      if (MMath.Approx(regenRate, 0f, 0.001f)) { return; }

      _timeSinceHealthRegen += Time.deltaTime;
      int count = 0;
      while (_timeSinceHealthRegen >= regenRate) {
        _timeSinceHealthRegen -= regenRate;
        count++;
      }

      _destroyable.AddHealth(count);
    }

    /// <summary>
    /// Frozen wins over everything; otherwise relic multipliers apply first, then each Speed-type
    /// status effect multiplies by its SlowRate.
    /// </summary>
    public virtual float GetSpeed() {
      if (_state == ActorState.Frozen) { return 0; }
      float speed = GetModifiedStat(Speed, EffectStatOptions.Speed);
      for (int i = 0; i < _activeEffects.Count; i++) {
        StatusEffect se = _activeEffects[i];
        if (se.Type == StatusEffectType.Speed) {
          speed *= se.SlowRate;
        }
      }
      return speed;
    }

    protected override void Start() {
      base.Start();

      if (ActiveRelics == null) { ActiveRelics = new List<RelicInstance>(); }
      // Non-responsible peers get a kinematic body, and UpdatePosition ignores kinematic bodies,
      // so remote copies are never driven by local physics.
      bool responsible = NetworkManager.ResponsibleForObject(NetworkObj);

      _rigidbody.isKinematic = !responsible;
      _rigidbody.Sleep();
      if (ShouldSpawnDirectionIndicator) {
        SpawnDirectionIndicator();
      }
    }

    private void Update() {
      UpdateFromCaller();
      UpdateOcclusion();
    }

    protected void UpdateOcclusion() {
      if (!UseOcclusionRenderer) { return; }
      OcclusionRenderer.sprite = Renderer.sprite;
      OcclusionRenderer.sortingOrder = Renderer.sortingOrder;
    }

    protected virtual void OnDeath() { }

    private void SpawnDirectionIndicator() {
      DirectionIndicatorManager manager = TagSystem.GameObjectForTag("direction_indicators").GetComponent<DirectionIndicatorManager>();
      manager.AddNewIndicator(this.gameObject, DirectionIndicatorSprite);
    }

    /// <summary>
    /// Movement stays in the x/y plane with z velocity 0; a sleeping body is woken only when there
    /// is real motion, so a zero call leaves it asleep.
    /// </summary>
    protected void UpdatePosition(Vector2 dir, float speed) {
      if (_rigidbody.isKinematic) {
        return;
      }
      Vector3 velocity = new Vector3(dir.x * speed, dir.y * speed, 0);
      if (_map == null) {
        GetMap();
      }

      if (_rigidbody.IsSleeping() && velocity.magnitude > 0f) {
        _rigidbody.WakeUp();
      }
      _rigidbody.velocity = velocity;
      UpdateSortOrder();
    }

    /// <summary>
    /// Last value written to the renderer, so sortingOrder is set only when the rounded y actually
    /// changes.
    /// </summary>
    int _lastSortOrder = -1;
    protected void UpdateSortOrder() {
      _map = GetMap();         
      if (_map == null) { return; }
      int sortOrder = CalculateSortOrder(_map.Height, this.transform.position.y);
      if (_lastSortOrder != sortOrder) {
        Renderer.sortingOrder = sortOrder;
        _lastSortOrder = sortOrder;
      }
    }

    /// <summary>
    /// Sleeps the body first; the zero-speed UpdatePosition then clears velocity without waking it.
    /// </summary>
    public void FreezeMovement() {
      if (IsDead) { return; }
      _direction = Vector3.zero;
      if (!_rigidbody.IsSleeping()) {
        _rigidbody.Sleep();
      }
      UpdatePosition(_direction, 0);
    }

    /// <summary>
    /// In a networked game only the responsible peer broadcasts; other peers do nothing, and
    /// offline games apply the change directly.
    /// </summary>
    public void CallUpdateFacing(float x, float y) {
      if (NetworkManager.IsNetworkedGame) {
        if (NetworkManager.ResponsibleForObject(this.NetworkObj)) {
          this.Rpc("UpdateFacing", SendOptions.All, x, y);
        }
      }
      else {
        UpdateFacing(x, y);
      }
    }

    [OwnerRpc]
    protected void UpdateFacing(float x, float y) {
      if (!ShouldFlip) {
        this.transform.localScale = Vector3.one;
        return;
      }
      // x == 0 keeps the previous horizontal flip, and y == 0 keeps the previous BackFacing.
      if (x != 0) {
        this.transform.localScale = new Vector3(x < 0 ? -1 : 1, 1, 1);
      }
      if (y != 0) {
        BackFacing = y > 0 ? true : false;
      }
    }

    /// <summary>
    /// Networked peers without responsibility fall through to a local-only change; the enum travels
    /// as an int.
    /// </summary>
    public virtual void CallSetState(ActorState state) {
      if (NetworkManager.IsNetworkedGame && NetworkManager.ResponsibleForObject(this.NetworkObj)) {
        this.Rpc("SetState", SendOptions.All, (int)state);
      }
      else {
        SetState((int)state);
      }
    }

    [OwnerRpc]
    protected void SetState(int state) {
      _state = (ActorState)state;
      OnStateChange(state);
    }

    protected virtual void OnStateChange(int state) { }

    public virtual void CallChangeAnimation(string toCall, bool ignoreActorState = false) {
      // Checked before sending, so no RPC is sent for a no-op; ChangeAnimation checks again
      // because receivers may be in a different state.
      if ((!ignoreActorState && IsDead) || (_actorAnimator.IsPlaying && _actorAnimator.GetActiveAnimationName() == toCall)) { return; }
      if (NetworkManager.IsNetworkedGame && NetworkManager.ResponsibleForObject(this.NetworkObj)) {
        this.Rpc("ChangeAnimation", SendOptions.All, toCall, ignoreActorState);
      }
      else {
        ChangeAnimation(toCall, ignoreActorState);
      }
    }

    [OwnerRpc]
    protected void ChangeAnimation(string toRun, bool ignoreActorState = false) {
      ActorAnimator anim = _actorAnimator;
      if ((!ignoreActorState && IsDead) || (anim.IsPlaying && anim.GetActiveAnimationName() == toRun)) { return; }
      anim.Play(toRun);
      this.OnAnimationChange(toRun);
    }

    protected float GetAnimationLength(string toFind) {
      return _actorAnimator.GetAnimationLength(toFind);
    }

    /// <summary>
    /// Sent to all peers without a responsibility check; each receiver plays "run", but only the
    /// responsible peer stores knockback data and enters the Knockback state.
    /// </summary>
    public void CallKnockback(Vector3 hitFrom, float force) {
      if (this._state == ActorState.Dead || this._state == ActorState.Respawning) { return; }
      if (force == 0) { return; }
      if (NetworkManager.IsNetworkedGame) {
        Rpc("Knockback", SendOptions.All, hitFrom, force);
      }
      else {
        Knockback(hitFrom, force);
      }
    }

    [UncheckedRpc]
    public void Knockback(Vector3 hitFrom, float force) {
      if (!CanKnockback || this._state == ActorState.Attacking || this._state == ActorState.Dead || _state == ActorState.Respawning) { return; }
      this.CallChangeAnimation("run", false);
      if (!NetworkManager.IsNetworkedGame || NetworkManager.ResponsibleForObject(this.NetworkObj)) {
        // Pushes the actor away from the hit point; normalized, so force alone sets the speed.
        this._knockbackDirection = (this.transform.position - hitFrom);
        _knockbackDirection.Normalize();
        _knockbackForce = force;
        // The modifier is 1 unless relics change it, so KnockbackTime 0.5 with one 1.5 relic lasts
        // 0.75 s.
        _knockbackTime = KnockbackTime * GetKnockbackModifier();
        _sinceKnockbackStarted = 0;
        CallSetState(ActorState.Knockback);
      }
    }

    protected float GetTimeDiffAsFloat() {
      return _timeDiff / 1000f;
    }

    /// <summary>
    /// Truncates to whole milliseconds: a 0.0167 s frame gives 16.
    /// </summary>
    protected long GetDeltaTimeAsLong() {
      return (long)(Time.deltaTime * 1000);
    }

    /// <summary>
    /// For example, a _timeDiff of 150 ms with speed 4 along +x moves the result 0.6 units from
    /// _correctPos.
    /// </summary>
    protected virtual Vector3 GetPredictedPosition() {
      return _correctPos + _direction * GetSpeed() * GetTimeDiffAsFloat();
    }

    /// <summary>
    /// Force falls linearly to zero: force 10 over 0.5 s is 5 at 0.25 s; once time runs out,
    /// OnKnockbackComplete must leave the Knockback state, or this keeps firing.
    /// </summary>
    protected void HandleKnockback() {
      _direction = _knockbackDirection;
      _sinceKnockbackStarted += Time.deltaTime;
      if (_sinceKnockbackStarted >= _knockbackTime) {
        this.OnKnockbackComplete();
      }
      else {
        float force = _knockbackForce * (1.0f - (_sinceKnockbackStarted / _knockbackTime));
        UpdatePosition(new Vector2(_knockbackDirection.x, _knockbackDirection.y), force);
      }
    }

    /// <summary>
    /// At most one effect per type is added here; a repeat refreshes the existing instance, and the
    /// new object is dropped without OnAddition.
    /// </summary>
    public void AddStatusEffect(StatusEffect toAdd) {
      StatusEffect existing = GetActiveEffectForType(toAdd.Type);
      if (existing != null) {
        existing.Refresh();
      }
      else {
        toAdd.Owner = this;
        _activeEffects.Add(toAdd);
        toAdd.OnAddition();
      }
    }

    public void RemoveStatusEffect(StatusEffect toRemove) {
      _activeEffects.Remove(toRemove);
    }

    protected StatusEffect GetActiveEffectForType(StatusEffectType t) {
      if (_activeEffects == null) { return null; }
      foreach (StatusEffect se in _activeEffects) {
        if (se.Type == t) { return se; }
      }
      return null;
    }

    protected void UpdateStatusEffects() {
      // Iterates backwards so an effect that removes itself through RemoveStatusEffect during
      // Update does not cause another to be skipped.
      for (int i = _activeEffects.Count - 1; i >= 0; i--) {
        _activeEffects[i].Update();
      }
    }

    protected void ClearStatusEffects() {
      _activeEffects.Clear();
    }

    public void CallJumpToPosition(Vector3 pos) {
      if (NetworkManager.IsNetworkedGame) {
        Rpc("JumpToPosition", SendOptions.All, pos);
      }
      else {
        JumpToPosition(pos);
      }
    }

    [OwnerRpc]
    protected void JumpToPosition(Vector3 pos) {
      transform.position = pos;
      // Resets the prediction base too, so extrapolation starts from the new spot instead of
      // pulling the actor back.
      _correctPos = pos;
    }

    /// <summary>
    /// Without a source argument, it uses the object's AudioSource or creates one; later calls find
    /// the created one through GetComponent.
    /// </summary>
    public void PlaySFX(string toPlay, AudioSource source = null) {
      if (source == null) {
        source = GetComponent<AudioSource>();
        if (source == null) {
          source = CreateSource();
        }

      }
      Auditory.SoundEffect eff = Catalog<Auditory.SoundEffect>.GetEntryByName(toPlay);
      eff.Play(source);
    }

    public void StopSFX(AudioSource source = null) {
      if (source == null) {
        source = GetComponent<AudioSource>();
        if (source == null) {
          return;
        }
      }

      source.Stop();
    }

    private AudioSource CreateSource() {
      AudioSource source = gameObject.AddComponent<AudioSource>();
      // 3D sound with linear fade between 12 and 18 units; it plays only when asked, not on awake.
      source.minDistance = 12;
      source.maxDistance = 18;
      source.rolloffMode = AudioRolloffMode.Linear;
      source.spatialBlend = 1f;
      source.playOnAwake = false;
      return source;
    }
  }
}
