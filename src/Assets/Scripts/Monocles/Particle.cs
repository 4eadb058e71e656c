using UnityEngine;

namespace Alsatix.Monocles
{
    public struct Particle
    {
        public bool Alive;
        public float StartingLife;
        public float Life;
        public float WorldRot;
        public float Rot;
        public float AngularVelocity;
        public Vector2 Pos;
        public Vector2 WorldPos;
        public Vector2 StartingVelocity;
        public Vector2 Velocity;
        public Vector2 Scale;
        public Color Color;
        public int SpriteIdx;
    }
}
