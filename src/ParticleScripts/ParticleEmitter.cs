using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Alsatix.Monocles
{
    /// <summary>
    /// Describes the parameters of an emitter with adjustable geometry and spawning area.
    /// </summary>
    [Serializable]
    public class ParticleEmitter
    {
        /// <summary>
        /// If the Type is Square, define the dimensions along the X and Y axis.
        /// </summary>
        public Vector2 Dimensions;
        /// <summary>
        /// Whether or not particles spawn in the empty space or only at the outer edge.
        /// For example, if the ParticleEmitterType is set to Circle, and this is set to true,
        /// particles will only spawn at the outer edge of a circle; if this is false, they may
        /// spawn in the circle's empty space.
        /// </summary>
        public bool FromEdge;
        /// <summary>
        /// If the Type is a Circle, define the radius of the emitter.
        /// </summary>
        public float Radius;
        /// <summary>
        /// The overall type of emitter.
        /// </summary>
        public EmitterType Type;

        /// <summary>
        /// Select a random particle placement from the emitter area, which may be off-screen
        /// depending on game context.
        /// </summary>
        public Vector2 GetPoint()
        {
            // Any other Type gives Vector2.zero.
            switch (Type)
            {
                case EmitterType.Circle:
                    return GetPointFromCircle();
                case EmitterType.Square:
                    return GetPointFromSquare();
            }

            return Vector2.zero;
        }

        public Vector2 GetPointFromCircle()
        {
            // Gives a uniform point in a disc of Radius. With FromEdge the sample is pushed onto
            // the rim, which keeps its angle uniform.
            if (FromEdge)
                return UnityEngine.Random.insideUnitCircle.normalized * Radius;
            else
                return UnityEngine.Random.insideUnitCircle * Radius;
        }

        /// <summary>
        /// Dimensions act as half-sizes: Dimensions (3, 2) spans x in [-3, 3] and y in [-2, 2], a 6
        /// by 4 area.
        /// </summary>
        public Vector2 GetPointFromSquare()
        {
            if (FromEdge)
            {
                // Picks the side sign first, then a vertical or horizontal edge at even odds, so
                // each edge gets a quarter of the points whatever its length. With Dimensions (4,
                // 1) the short edges, 2 long, get as many points as the 8-long ones.
                int neg = (UnityEngine.Random.Range(0f, 1f) < 0.5f ? -1 : 1);

                if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
                {
                    // Left or right edge: x is fixed at plus or minus Dimensions.x.
                    return new Vector2(neg * Dimensions.x, UnityEngine.Random.Range(-Dimensions.y, Dimensions.y));
                }
                else
                {
                    return new Vector2(UnityEngine.Random.Range(-Dimensions.x, Dimensions.x), neg * Dimensions.y);
                }
            }
            else
            {
                return new Vector2(UnityEngine.Random.Range(-Dimensions.x, Dimensions.x), UnityEngine.Random.Range(-Dimensions.y, Dimensions.y));
            }
        }
    }

    /// <summary>
    /// Serializable key lists turned into a Unity Gradient on demand.
    /// </summary>
    [Serializable]
    public class GradientData
    {
        [Serializable]
        public struct GradientColorData
        {
            public Color Color;
            public float Time;
        }
        [Serializable]
        public struct GradientAlphaData
        {
            public float Alpha;
            public float Time;
        }



        public GradientAlphaData[] Alphas;
        public GradientColorData[] Colors;

        /// <summary>
        /// Builds a new Gradient on each call. Null Colors or Alphas throws, and key times are used
        /// as given.
        /// </summary>
        public Gradient MakeGradient()
        {
            var gradient = new Gradient();

            GradientColorKey[] colorKeys = new GradientColorKey[Colors.Length];
            for (int i = 0; i < colorKeys.Length; i++)
            {
                colorKeys[i].color = Colors[i].Color;
                colorKeys[i].time = Colors[i].Time;
            }

            GradientAlphaKey[] alphaKeys = new GradientAlphaKey[Alphas.Length];
            for(int i = 0; i < alphaKeys.Length; i++)
            {
                alphaKeys[i].alpha = Alphas[i].Alpha;
                alphaKeys[i].time = Alphas[i].Time;
            }

            gradient.SetKeys(colorKeys, alphaKeys);

            return gradient;
        }
    }

    /// <summary>
    /// Serializable keys turned into an AnimationCurve on demand.
    /// </summary>
    [Serializable]
    public class CurveData
    {
        [Serializable]
        public struct KeyframeData
        {
            public float Time;
            public float Value;
        }

        public KeyframeData[] Keys;

        public AnimationCurve MakeCurve()
        {
            // Keyframes start with zero tangents, the struct default.
            Keyframe[] frames = new Keyframe[Keys.Length];
            for(int i = 0; i < frames.Length; i++)
            {
                frames[i].time = Keys[i].Time;
                frames[i].value = Keys[i].Value;
            }

            AnimationCurve crv = new AnimationCurve(frames);

            // Weight 0 evens out each key's in and out tangents. The indices are those of the
            // curve's keys, not of Keys.
            for(int i = 0; i < Keys.Length; i++)
            {
                crv.SmoothTangents(i, 0);
            }

            return crv;
        }
    }

    /// <summary>
    /// Serializable settings for one particle system. Validate checks only sprite references.
    /// </summary>
    [Serializable]
    public class ParticleData : ICatalogEntry, IModResource
    {
        public ParticleAngularForceType AngularForceType;
        /// <summary>
        /// Define how individual particle angular velocity is computed.
        /// </summary>
        public ParticleAngularVelocityType AngularVelocityType;
        public int BurstCount;
        /// <summary>
        /// Gradient for particle color over time.
        /// </summary>
        public GradientData ColorOverTime;
        /// <summary>
        /// Particle coloring type
        /// </summary>
        public ParticleColorType ColorType;
        /// <summary>
        /// If a particle system does *not* loop, and this is set to true, then
        /// at the end of the burst/emission, the system will be destroyed.
        /// </summary>
        public bool DestroyOnFinish;
        /// <summary>
        /// How long to run for if not looping
        /// </summary>
        public float Duration;
        /// <summary>
        /// Number of particles to spawn per second.
        /// </summary>
        public float EmitRate;
        public ParticleEmitter Emitter;
        public ParticleEmitType EmitType;
        /// <summary>
        /// A fixed value to use as the angular force.
        /// </summary>
        public float ExplicitAngularForce;
        /// <summary>
        /// Explicit range for angular velocity values (in deg/sec)
        /// </summary>
        public Vector2 ExplicitAngularVelocity;
        /// <summary>
        /// Explicit range for overall forces
        /// </summary>
        public Vector2 ExplicitForce;
        /// <summary>
        /// Explicit range for the heading vector, assumed to be normalized.
        /// </summary>
        public Vector2 ExplicitHeading;
        /// <summary>
        /// Explicit range for particle rotation (in degrees)
        /// </summary>
        public Vector2 ExplicitRotation;
        public Vector2 ExplicitScale;
        public Color FixedColor;
        /// <summary>
        /// Only used if the SpriteType is Fixed
        /// </summary>
        public string FixedSprite;
        public float ForceMultiplier;
        public ParticleForceType ForceType;
        public ParticleHeadingBasis HeadingBasis;
        /// <summary>
        /// The range of speeds that the particles will start with
        /// </summary>
        public Vector2 InitialSpeed;
        /// <summary>
        /// Should particles be transformed along with its emitter system?
        /// </summary>
        public bool IsWorldSpace;
        /// <summary>
        /// Whether or not particles keep generating particles over time.
        /// </summary>
        public bool Looping;

        public string MaterialName;
        /// <summary>
        /// The maximum number of particles this system can spawn.
        /// </summary>
        public int MaxParticles;
        public string Name;
        /// <summary>
        /// Range of how long each particle lives.
        /// </summary>
        public Vector2 ParticleLife;
        /// <summary>
        /// Whether or not this particle system should initially start running when
        /// it's loaded.
        /// </summary>
        public bool PlayOnStart;
        public string[] RandomSprites;
        /// <summary>
        /// Determines how particles are rotated
        /// </summary>
        public ParticleRotationType RotationType;
        /// <summary>
        /// Only applies when ParticleScaleType == OverTime.
        /// Describes the scale of particles over time. X-axis is 0-1 lifetime,
        /// Y-axis is 0-1 normalized scale between Max and Min.
        /// </summary>
        public CurveData ScaleOverTime;
        public ParticleScaleType ScaleType;
        public string SortingLayer;
        public int SortingOrder;
        public string source;
        public string[] SpriteAnimation;
        public ParticleSpriteType SpriteType;

        public string GetName()
        {
            return Name;
        }

        public string GetModFile()
        {
            return source;
        }

        /// <summary>
        /// Checks every sprite name for the current SpriteType against SpriteCatalog and records
        /// one error per missing name, so all problems come out in one pass. Other sprite types
        /// always pass.
        /// </summary>
        public bool Validate(List<ValidationError> errors)
        {
            bool ret = true;
            switch(SpriteType)
            {
                case ParticleSpriteType.Fixed:
                    if(SpriteCatalog.Instance.GetSprite(FixedSprite) == null)
                    {
                        ret = false;
                        errors.Add(new ValidationError(this, "Missing/invalid fixed sprite"));
                    }
                    break;
                case ParticleSpriteType.Random:
                    // A null RandomSprites array throws here rather than adding an error, and the
                    // same holds for SpriteAnimation below.
                    foreach(var sprite in RandomSprites)
                    {
                        if(SpriteCatalog.Instance.GetSprite(sprite) == null)
                        {
                            ret = false;
                            errors.Add(new ValidationError(this, "Missing random sprite: " + sprite));
                        }
                    }
                    break;
                case ParticleSpriteType.Animation:
                    foreach (var sprite in SpriteAnimation)
                    {
                        if (SpriteCatalog.Instance.GetSprite(sprite) == null)
                        {
                            ret = false;
                            errors.Add(new ValidationError(this, "Missing animation sprite: " + sprite));
                        }
                    }
                    break;
            }

            return ret;
        }
    }
}
