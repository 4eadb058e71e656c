/*
 * Simulates and draws a pool of 2D particles configured by a ParticleData asset, building one
 * dynamic mesh with a quad per live particle. InitializeEffect sizes every buffer from
 * Data.MaxParticles, binds the material and texture, and caches sprite UV rectangles; Play then
 * resets the pool and, for burst effects, emits at once. While playing, Update emits by time and
 * tracks Duration, and LateUpdate advances each live particle and rewrites the shared vertex, UV,
 * color and index arrays before pushing them to the mesh. Free slots circulate through the
 * _available queue: emission dequeues an index, and a particle whose life runs out enqueues it
 * again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Alsatix.Monocles
{
    public class DataDrivenParticleEffect : MonoBehaviour
    {
        private Rect[] _animationSpritesUVs;
        /// <summary>
        /// Free slot indices; a slot is queued exactly when its particle is not Alive, and
        /// ResetSystem clears the queue before refilling it so no index appears twice.
        /// </summary>
        private Queue<int> _available;
        private Color[] _col;
        private float _delta;
        private Rect _fixedSpriteUVs;
        private Gradient _gradient;
        /// <summary>
        /// Triangle indices, six per slot; entries past the live quads are zero, forming degenerate
        /// triangles that draw nothing.
        /// </summary>
        private int[] _inds;
        /// <summary>
        /// Tells LateUpdate to simulate; set by any emission and recomputed from the particles on
        /// each LateUpdate.
        /// </summary>
        private bool _liveParticles;
        private Mesh _mesh;
        private bool _playing;
        private Rect[] _randomSpritesUVs;
        private AnimationCurve _scale;
        private float _sinceStart;
        private Vector2[] _uvs;
        /// <summary>
        /// Four vertices per slot, packed so live particles fill the front; null until CreateMesh
        /// runs, which marks the effect as uninitialized.
        /// </summary>
        private Vector3[] _verts;
        public ParticleData Data;
        public MeshFilter MeshFilter;
        public MeshRenderer MeshRenderer;
        public Particle[] Particles;

        public bool IsPlaying { get { return _playing; } }

        private void Start()
        {
            // Skips initialization if Play has already run it before Start.
            if (Data != null && _verts == null)
            {
                InitializeEffect();
            }
        }

        public void Play()
        {
            // No recursion happens when InitializeEffect calls Play, because CreateMesh has set
            // _verts by then.
            if(_verts == null)
            {
                InitializeEffect();
            }
            _playing = true;
            // Playing again restarts the effect: live particles are killed and the timers zeroed.
            ResetSystem();
        }

        public void Stop()
        {
            // Halts only emission and duration tracking; live particles keep moving in LateUpdate
            // until their life ends.
            _playing = false;
        }

        private void ResetSystem()
        {
            _delta = 0.0f;
            _sinceStart = 0.0f;

            // Reset all particles and data
            _available.Clear();
            // Data.MaxParticles must match the sizes used in InitializeEffect, so it cannot change
            // after initialization.
            for (var i = 0; i < Data.MaxParticles; i++)
            {
                Particles[i].Alive = false;
                _available.Enqueue(i);
            }

            Array.Clear(_inds, 0, _inds.Length);

            // Each Play, and each loop restart of a burst effect, fires one BurstCount burst here.
            if (Data.EmitType == ParticleEmitType.Burst)
            {
                Emit(Data.BurstCount);
            }
        }

        public void InitializeEffect()
        {
            if (MeshFilter == null)
            {
                MeshFilter = gameObject.AddComponent<MeshFilter>();
            }

            if (MeshRenderer == null)
            {
                MeshRenderer = gameObject.AddComponent<MeshRenderer>();
            }

            // SetTexture writes through MeshRenderer.material, so the catalog material must be
            // assigned first.
            MeshRenderer.material = MaterialCatalog.GetMaterial(Data.MaterialName);
            // CreateMesh also allocates the vertex, UV, color and index buffers.
            _mesh = CreateMesh();
            MeshFilter.mesh = _mesh;

            SetTexture();
            CacheUVs();

            MeshRenderer.sortingLayerName = Data.SortingLayer;
            MeshRenderer.sortingOrder = Data.SortingOrder;

            Particles = new Particle[Data.MaxParticles];
            _available = new Queue<int>(Data.MaxParticles);

            // Gradient and curve exist only for their matching types, and only those types
            // evaluate them.
            if (Data.ColorType == ParticleColorType.Gradient)
            {
                _gradient = Data.ColorOverTime.MakeGradient();
            }

            if (Data.ScaleType == ParticleScaleType.Curve)
            {
                _scale = Data.ScaleOverTime.MakeCurve();
            }

            for (int i = 0; i < Data.MaxParticles; i++)
            {
                _available.Enqueue(i);
                Particles[i].Alive = false;
            }

            // Comes last because Play resets the pool and may emit, which needs everything set up
            // above.
            if (Data.PlayOnStart)
            {
                Play();
            }
        }

        private void SetTexture()
        {
            Sprite spriteForTexture = null;

            // Only one texture is bound, taken from the first sprite listed, so every Random or
            // Animation sprite must share that texture for the cached UVs to line up.
            switch (Data.SpriteType)
            {
                case ParticleSpriteType.Fixed:
                    spriteForTexture = SpriteCatalog.Instance.GetSprite(Data.FixedSprite);
                    break;
                case ParticleSpriteType.Random:
                    spriteForTexture = SpriteCatalog.Instance.GetSprite(Data.RandomSprites[0]);
                    break;
                case ParticleSpriteType.Animation:
                    spriteForTexture = SpriteCatalog.Instance.GetSprite(Data.SpriteAnimation[0]);
                    break;
            }

            MeshRenderer.material.mainTexture = spriteForTexture.texture;
        }

        /// <summary>
        /// Turns each sprite's pixel textureRect into 0–1 UVs: a 32×32 rect at (64, 0) in a 256×128
        /// texture gives xMin 0.25, xMax 0.375, yMin 0, yMax 0.25. Setting xMin keeps xMax fixed,
        /// so the edges can be divided one at a time.
        /// </summary>
        private void CacheUVs()
        {
            Sprite sprite = null;

            switch (Data.SpriteType)
            {
                case ParticleSpriteType.Fixed:
                    sprite = SpriteCatalog.Instance.GetSprite(Data.FixedSprite);
                    _fixedSpriteUVs = sprite.textureRect;
                    _fixedSpriteUVs.xMin /= sprite.texture.width;
                    _fixedSpriteUVs.xMax /= sprite.texture.width;
                    _fixedSpriteUVs.yMin /= sprite.texture.height;
                    _fixedSpriteUVs.yMax /= sprite.texture.height;
                    break;
                case ParticleSpriteType.Random:
                    _randomSpritesUVs = new Rect[Data.RandomSprites.Length];
                    for (var i = 0; i < Data.RandomSprites.Length; i++)
                    {
                        sprite = SpriteCatalog.Instance.GetSprite(Data.RandomSprites[i]);
                        _randomSpritesUVs[i] = sprite.textureRect;
                        _randomSpritesUVs[i].xMin /= sprite.texture.width;
                        _randomSpritesUVs[i].xMax /= sprite.texture.width;
                        _randomSpritesUVs[i].yMin /= sprite.texture.height;
                        _randomSpritesUVs[i].yMax /= sprite.texture.height;
                    }
                    break;
                case ParticleSpriteType.Animation:
                    _animationSpritesUVs = new Rect[Data.SpriteAnimation.Length];
                    for (var i = 0; i < Data.SpriteAnimation.Length; i++)
                    {
                        sprite = SpriteCatalog.Instance.GetSprite(Data.SpriteAnimation[i]);
                        _animationSpritesUVs[i] = sprite.textureRect;
                        _animationSpritesUVs[i].xMin /= sprite.texture.width;
                        _animationSpritesUVs[i].xMax /= sprite.texture.width;
                        _animationSpritesUVs[i].yMin /= sprite.texture.height;
                        _animationSpritesUVs[i].yMax /= sprite.texture.height;
                    }
                    break;
            }
        }

        private void ResetParticleAtIndex(int i)
        {
            Particles[i].StartingLife = Random.Range(Data.ParticleLife.x, Data.ParticleLife.y);
            Particles[i].Life = Particles[i].StartingLife;
            // Pos is in the mesh's local space, since AddParticleToMesh writes it straight into
            // vertices; WorldPos snapshots the transform so world-space particles can cancel its
            // later movement.
            Particles[i].Pos = Data.Emitter.GetPoint();
            Particles[i].WorldPos = transform.position;
			float startRot = transform.rotation.eulerAngles.z;
			Particles[i].WorldRot = startRot;

            // Must follow setting Pos, because the FromCenter basis reads it.
            var heading = CalculateHeadingForParticle(i);

            Particles[i].StartingVelocity = heading * Random.Range(Data.InitialSpeed.x, Data.InitialSpeed.y);
            Particles[i].Velocity = Particles[i].StartingVelocity;


            CalculateRotationForParticle(i, heading);
            CalculateAngularVelocityForParticle(i);
            CalculateScaleForParticle(i);
            CalculateColorForParticle(i);
            SelectStartingSprite(i);

            Particles[i].Alive = true;
        }

        private void SelectStartingSprite(int i)
        {
            switch (Data.SpriteType)
            {
                case ParticleSpriteType.Fixed:
                case ParticleSpriteType.Animation:
                    Particles[i].SpriteIdx = 0;
                    break;
                case ParticleSpriteType.Random:
                    // Integer Random.Range excludes the upper bound, giving 0 to Length - 1.
                    Particles[i].SpriteIdx = Random.Range(0, Data.RandomSprites.Length);
                    break;
            }
        }

        private void CalculateColorForParticle(int i)
        {
            switch (Data.ColorType)
            {
                case ParticleColorType.None:
                    Particles[i].Color = Color.white;
                    break;
                case ParticleColorType.Gradient:
                    Particles[i].Color = _gradient.Evaluate(0.0f);
                    break;
                case ParticleColorType.Fixed:
                    Particles[i].Color = Data.FixedColor;
                    break;
            }
        }

        private void CalculateScaleForParticle(int i)
        {
            float newScale;
            switch (Data.ScaleType)
            {
                case ParticleScaleType.None:
                    newScale = 1.0f;
                    break;
                case ParticleScaleType.Curve:
                    newScale = _scale.Evaluate(0.0f);
                    break;
                case ParticleScaleType.Fixed:
                    // Drawn once per particle and never changed afterwards.
                    newScale = Random.Range(Data.ExplicitScale.x, Data.ExplicitScale.y);
                    break;
                default:
                    newScale = 1.0f;
                    break;
            }
            // x and y always get the same value.
            Particles[i].Scale.x = newScale;
            Particles[i].Scale.y = newScale;
        }

        private void CalculateAngularVelocityForParticle(int i)
        {
            switch (Data.AngularVelocityType)
            {
                case ParticleAngularVelocityType.None:
                    Particles[i].AngularVelocity = 0.0f;
                    break;
                case ParticleAngularVelocityType.ExplicitAngularVelocity:
                    Particles[i].AngularVelocity = Random.Range(Data.ExplicitAngularVelocity.x, Data.ExplicitAngularVelocity.y);
                    break;
            }
        }

        private void CalculateRotationForParticle(int i, Vector2 heading)
        {
            var newRot = 0.0f;
            switch (Data.RotationType)
            {
                case ParticleRotationType.ExplicitRotation:
                    // Converts degrees to the radians used by Math.Cos and Math.Sin: 90 becomes
                    // about 1.571.
                    newRot = Random.Range(Data.ExplicitRotation.x, Data.ExplicitRotation.y)*Mathf.PI/180.0f;
                    break;
                case ParticleRotationType.InheritFromHeading:
                    // A zero heading has no angle, so rotation stays 0; heading (0, 1) gives π/2.
                    if (heading != Vector2.zero)
                    {
                        newRot = (float) Math.Atan2(heading.y, heading.x);
                    }
                    break;
            }

            Particles[i].Rot = newRot;
        }

        private Vector2 CalculateHeadingForParticle(int i)
        {
            Vector2 heading;
            switch (Data.HeadingBasis)
            {
                case ParticleHeadingBasis.Random:
                    heading = Random.insideUnitCircle.normalized;
                    break;
                // A particle spawned exactly at the center normalises to a zero heading and so
                // gets no initial velocity.
                case ParticleHeadingBasis.FromCenter:
                    // direction from center of the burst to the emission point
                    heading = Particles[i].Pos.normalized;
                    break;
                case ParticleHeadingBasis.ExplicitVelocity:
                    // Not normalised, so its length scales speed: (0, 2) with speed 3 gives
                    // velocity (0, 6).
                    heading = Data.ExplicitHeading;
                    break;
                default:
                    heading = Vector2.zero;
                    break;
            }
            return heading;
        }

		/// <summary>
		/// For all the one-time calcs, to account for world space, we apply the inverse of the rotation 
		/// </summary>
		/// <param name="i"></param>
		private void UpdateVelocitiesForWorldSpace(int i)
		{
			if(!Data.IsWorldSpace)
			{
				return;
			}
			float startRot = -Particles[i].WorldRot * 180.0f/Mathf.PI;
			
			var vel = Particles[i].Velocity;
			var sv = Particles[i].StartingVelocity;
			float cos = Mathf.Cos(startRot);
			float sin = Mathf.Sin(startRot);
			var newVel = new Vector2 ( vel.x * cos + vel.y * sin, vel.x * sin + vel.y * cos );
			Particles[i].Velocity = newVel;

			newVel = new Vector2 ( sv.x * cos + sv.y * sin, sv.x * sin + sv.y * cos );
			Particles[i].StartingVelocity = newVel;
		}

        /// <summary>
        /// Built once per effect: 100 slots give 400 vertices and 600 indices. The all-zero index
        /// buffer draws nothing until particles exist, and normals facing +z are set only here.
        /// MarkDynamic hints that the buffers are rewritten often.
        /// </summary>
        private Mesh CreateMesh()
        {
            var mesh = new Mesh();
            mesh.MarkDynamic();

            _verts = new Vector3[Data.MaxParticles * 4];
            _uvs = new Vector2[Data.MaxParticles * 4];
            _col = new Color[Data.MaxParticles * 4];

            var normals = new Vector3[Data.MaxParticles * 4];

            var vidx = 0;
            for (var i = 0; i < Data.MaxParticles; i++)
            {
                _uvs[vidx] = new Vector2(0, 1);
                _uvs[vidx + 1] = new Vector2(1, 1);
                _uvs[vidx + 2] = new Vector2(0, 0);
                _uvs[vidx + 3] = new Vector2(1, 0);

                _col[vidx] = Color.white;
                _col[vidx + 1] = Color.white;
                _col[vidx + 2] = Color.white;
                _col[vidx + 3] = Color.white;

                normals[vidx].z = 1;
                normals[vidx + 1].z = 1;
                normals[vidx + 2].z = 1;
                normals[vidx + 3].z = 1;

                vidx += 4;
            }

            _inds = new int[Data.MaxParticles * 6];

            mesh.vertices = _verts;
            mesh.colors = _col;
            mesh.uv = _uvs;
            mesh.normals = normals;
            mesh.triangles = _inds;

            return mesh;
        }

        /// <summary>
        /// Spawns one particle per EmitRate seconds accumulated. With EmitRate 0.1 and 0.25 s
        /// gathered, it spawns one and advances it by the 0.15 left, then another advanced by 0.05,
        /// then stops since 0.05 is not above 0.1. With the pool empty _delta keeps growing, so
        /// several particles spawn at once when slots free up.
        /// </summary>
        private void EmitIfNeeded()
        {
            switch (Data.EmitType)
            {
                case ParticleEmitType.Time:
                    _delta += Time.deltaTime;
                    while (_delta > Data.EmitRate && _available.Count > 0)
                    {
                        _delta -= Data.EmitRate;
                        var idx = _available.Dequeue();
                        ResetParticleAtIndex(idx);
                        UpdateParticle(idx, _delta);
                        _liveParticles = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Spawns up to count particles at once, dropping requests beyond the free slots; the pool
        /// queue exists only after InitializeEffect.
        /// </summary>
        public void Emit(int count)
        {
            for (var i = 0; i < count && _available.Count > 0; i++)
            {
                var idx = _available.Dequeue();
                ResetParticleAtIndex(idx);
            }
            _liveParticles = true;
        }

        /// <summary>
        /// At Duration a looping burst effect resets and bursts again, a looping timed effect
        /// simply keeps emitting, and a non-looping effect stops emitting; _sinceStart stops
        /// increasing there until the next reset.
        /// </summary>
        private void UpdateDuration()
        {
            if (_sinceStart >= Data.Duration)
            {
                if (Data.Looping)
                {
                    switch (Data.EmitType)
                    {
                        case ParticleEmitType.Burst:
                            ResetSystem();
                            break;
                    }
                } else
                {
                    _playing = false;
                }
            } else
            {
                _sinceStart += Time.deltaTime;
            }
        }

        private void Update()
        {
            // World-space effects keep the transform unrotated so the mesh, whose vertices hold
            // particle positions, is not turned with the object.
            if (Data.IsWorldSpace)
            {
                transform.rotation = Quaternion.identity;
            }

            // If still playing emit particles
            if (_playing)
            {
                EmitIfNeeded();
                UpdateDuration();
            }

            // Check to see if the system is complete
            if (!_playing && !_liveParticles && Data.DestroyOnFinish)
            {
                Die();
            }
        }

        private void LateUpdate()
        {
            // Repeated after every Update has run, undoing rotation applied by other components in
            // between.
            if (Data.IsWorldSpace)
            {
                transform.rotation = Quaternion.identity;
            }

            // The pass in which the last particle expires still counts and draws it and returns
            // true; the next pass uploads an empty index buffer and returns false, after which the
            // mesh is left untouched.
            if (_liveParticles)
            {
                _liveParticles = UpdateParticles();
                UpdateMesh();
            }
        }

        private void OnDestroy()
        {
            // A mesh created in code is not freed with its GameObject, so the one from CreateMesh
            // is destroyed here.
            Destroy(_mesh);
        }

        private void Die()
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// Packs live particles into the front of the buffers regardless of slot: live slots 0, 5
        /// and 9 take vertices 0–11 and indices 0–17. Later indices are zeroed so earlier frames'
        /// quads stop drawing; stale vertices remain but are unreferenced.
        /// </summary>
        private bool UpdateParticles()
        {
            var curVert = 0;
            var curIndex = 0;
            var liveParticles = false;

            var delta = Time.deltaTime;

            for (var i = 0; i < Particles.Length; i++)
            {
                if (!Particles[i].Alive)
                {
                    continue;
                }

                liveParticles = true;

                UpdateParticle(i, delta);
                AddParticleToMesh(i, curVert, curIndex);

                curVert += 4;
                curIndex += 6;
            }
            
            for (var i = curIndex; i < _inds.Length; i++)
            {
                _inds[i] = 0;
            }

            return liveParticles;
        }

        private void UpdateMesh()
        {
            // Vertices go before triangles because Unity checks indices against the current vertex
            // count.
            _mesh.vertices = _verts;
            _mesh.uv = _uvs;
            _mesh.triangles = _inds;
            _mesh.colors = _col;
            MeshFilter.mesh = _mesh;
        }

        /// <summary>
        ///     Update and copy data to the verts array
        /// </summary>
        /// <param name="idx"></param>
        /// <param name="delta"></param>
        private void UpdateParticle(int idx, float delta)
        {
            // Expired particles free their slot; a zero StartingLife ends here before the division
            // below could see it.
            if (Particles[idx].Life <= 0)
            {
                Particles[idx].Alive = false;
                _available.Enqueue(idx);
                return;
            }

            // percent of total life that we are started
            var perc = 1 - (Particles[idx].Life/Particles[idx].StartingLife);

            // decay particle
            Particles[idx].Life -= delta;

            // The age fraction is taken before Life drops, running from 0 at spawn toward 1:
            // StartingLife 2 and Life 0.5 give 0.75. Position uses the velocity from before this
            // step's force, and rotation the angular velocity from before this step's angular
            // force.
            UpdateParticlePosition(idx, delta);
            UpdateParticleColor(idx, perc);
            UpdateParticleScale(idx, perc);
            UpdateParticleVelocity(idx, delta);
            UpdateParticleRotation(idx, delta);
            UpdateParticleAngularVelocity(idx, delta);
            UpdateParticleSprite(idx, perc);
        }

        private void UpdateParticleSprite(int idx, float perc)
        {
            switch (Data.SpriteType)
            {
                case ParticleSpriteType.Animation:
                    // Frame grows with age: 4 frames at fraction 0.6 give floor(2.4) = 2; the
                    // clamp stops a fraction of 1 from indexing past the last frame.
                    var frameCount = Data.SpriteAnimation.Length;
                    Particles[idx].SpriteIdx = (int)Math.Floor(frameCount * perc);
                    if (Particles[idx].SpriteIdx == frameCount)
                    {
                        Particles[idx].SpriteIdx = frameCount - 1;
                    }
                    break;
            }
        }

        private void UpdateParticlePosition(int idx, float delta)
        {
            Particles[idx].Pos.x += Particles[idx].Velocity.x * delta;
            Particles[idx].Pos.y += Particles[idx].Velocity.y * delta;

            // world space needs to move the world position with the transform
            if (Data.IsWorldSpace)
            {
                // Subtracting the transform's movement keeps a particle still in the world: a move
                // from (0, 0) to (1, 0) shifts Pos by -1 in x.
                var localWorldPos = (Vector2) transform.position;
                var moveAmount = localWorldPos - Particles[idx].WorldPos;
                Particles[idx].Pos -= moveAmount;
                Particles[idx].WorldPos = localWorldPos;
            }
        }

        private void UpdateParticleColor(int idx, float perc)
        {
            // None and Fixed colors keep their spawn value.
            switch (Data.ColorType)
            {
                case ParticleColorType.Gradient:
                    Particles[idx].Color = _gradient.Evaluate(perc);
                    break;
            }
        }

        private void UpdateParticleScale(int idx, float perc)
        {
            switch (Data.ScaleType)
            {
                case ParticleScaleType.Curve:
                    var scale = _scale.Evaluate(perc);
                    Particles[idx].Scale = new Vector2(scale, scale);
                    break;
            }
        }

        private void UpdateParticleVelocity(int idx, float delta)
        {
            switch (Data.ForceType)
            {
                // Adds StartingVelocity × ForceMultiplier per second: (2, 0) with multiplier -1
                // slows to about (0, 0) after one second, then reverses.
                case ParticleForceType.Multiplier:
                    var scale = Data.ForceMultiplier*delta;
                    Particles[idx].Velocity.x = Particles[idx].Velocity.x + (Particles[idx].StartingVelocity.x * scale);
                    Particles[idx].Velocity.y = Particles[idx].Velocity.y + (Particles[idx].StartingVelocity.y * scale);
                    break;
                case ParticleForceType.Explicit:
                    Particles[idx].Velocity.x = Particles[idx].Velocity.x + Data.ExplicitForce.x*delta;
                    Particles[idx].Velocity.y = Particles[idx].Velocity.y + Data.ExplicitForce.y*delta;
                    break;
            }
        }

        private void UpdateParticleRotation(int idx, float delta)
        {
            if (Particles[idx].AngularVelocity != 0.0f)
            {
                Particles[idx].Rot += Particles[idx].AngularVelocity*delta;
            }
        }

        private void UpdateParticleAngularVelocity(int idx, float delta)
        {
            switch (Data.AngularForceType)
            {
                case ParticleAngularForceType.ExplicitAngularForce:
                    Particles[idx].AngularVelocity += Data.ExplicitAngularForce*delta;
                    break;
            }
        }

        /// <summary>
        /// Writes a rotated, scaled quad centred on Pos. With Rot 0 and scale 1, cosRot is 0.5 and
        /// sinRot 0, giving corners (-0.5, 0.5), (0.5, 0.5), (-0.5, -0.5), (0.5, -0.5), so scale is
        /// the side length in local units.
        /// </summary>
        private void AddParticleToMesh(int i, int vidx, int iidx)
        {
            var cosRot = 0.5f*(float) Math.Cos(Particles[i].Rot)*Particles[i].Scale.x;
            var sinRot = 0.5f*(float) Math.Sin(Particles[i].Rot)*Particles[i].Scale.y;

            var px = Particles[i].Pos.x;
            var py = Particles[i].Pos.y;

            // top left
            _verts[vidx].x = -cosRot - sinRot + px;
            _verts[vidx].y = -sinRot + cosRot + py;
            
            // top right
            _verts[vidx + 1].x = cosRot - sinRot + px;
            _verts[vidx + 1].y = sinRot + cosRot + py;

            // bottom left
            _verts[vidx + 2].x = -cosRot + sinRot + px;
            _verts[vidx + 2].y = -sinRot - cosRot + py;

            // bottom right
            _verts[vidx + 3].x = cosRot + sinRot + px;
            _verts[vidx + 3].y = sinRot - cosRot + py;

            _col[vidx] = Particles[i].Color;
            _col[vidx + 1] = Particles[i].Color;
            _col[vidx + 2] = Particles[i].Color;
            _col[vidx + 3] = Particles[i].Color;

            // Triangles (TL, TR, BL) and (BL, TR, BR), numbered from the packed position vidx, not
            // the slot.
            _inds[iidx] = vidx;
            _inds[iidx + 1] = vidx + 1;
            _inds[iidx + 2] = vidx + 2;
            _inds[iidx + 3] = vidx + 2;
            _inds[iidx + 4] = vidx + 1;
            _inds[iidx + 5] = vidx + 3;

            var uv = GetUVs(i);
            // Left corners take xMin and top corners yMax, placing the sprite upright on the quad.
            _uvs[vidx].x = uv.xMin;
            _uvs[vidx + 1].x = uv.xMax;
            _uvs[vidx + 2].x = uv.xMin;
            _uvs[vidx + 3].x = uv.xMax;

            _uvs[vidx].y = uv.yMax;
            _uvs[vidx + 1].y = uv.yMax;
            _uvs[vidx + 2].y = uv.yMin;
            _uvs[vidx + 3].y = uv.yMin;
        }

        private Rect GetUVs(int idx)
        {
            // Fixed and any other type use the single cached rectangle.
            switch (Data.SpriteType)
            {
                case ParticleSpriteType.Random:
                    return _randomSpritesUVs[Particles[idx].SpriteIdx];
                case ParticleSpriteType.Animation:
                    return _animationSpritesUVs[Particles[idx].SpriteIdx];
                default:
                    return _fixedSpriteUVs;
            }
        }
    }
}
