/*
 * Describes one serialized boss bullet pattern and plays it as a coroutine on a CrabbyBastard.
 * DoAttack starts the routine chosen by Type on that component and waits for it to finish. Each
 * routine plays the bullet sound, asks the boss to spawn bullets at given angles and pauses
 * between volleys. Waves reads angle lists from WaveInfo, Radial fires evenly spaced rings that
 * turn a little each time, and Spray sweeps back and forth between two angles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Alsatix.Monocles
{
    [Serializable]
    public class BulletAttack
    {
        public enum AttackType { Waves, Spray, Radial }
        public AttackType Type;
        public List<BulletWaveInfo> WaveInfo;

        // Waves
        public int NumBulletWaves;
        public float TimeBetweenWaves;

        // Radial
        public int NumRadials;
        public float TimeBetweenRadials;
        public int BulletsPerRadial;

        // Spray
        public float SprayFireTime;
        public float SprayFireRate;
        public float MinSprayAngle;
        public float MaxSprayAngle;

        public IEnumerator DoAttack(CrabbyBastard cb)
        {
            switch (Type)
            {
                case AttackType.Waves:
                    yield return cb.StartCoroutine(PerformWaveAttack(cb));
                    break;
                case AttackType.Radial:
                    yield return cb.StartCoroutine(PerformRadialAttack(cb));
                    break;
                case AttackType.Spray:
                    yield return cb.StartCoroutine(PerformSprayAttack(cb));
                    break;
                default:
                    yield return 0;
                    break;
            }
        }

        private IEnumerator PerformWaveAttack(CrabbyBastard cb)
        {
            for (int i = 0; i < NumBulletWaves; i++)
            {
                // Wave entries are reused in a cycle: five waves over two entries use entries 0,
                // 1, 0, 1, 0.
                BulletWaveInfo info = WaveInfo[i % WaveInfo.Count];
                cb.PlayBulletSound();
                for (int j = 0; j < info.Angles.Count; j++)
                {
                    float angle = info.Angles[j];
                    cb.SpawnBullet(angle);
                }
                yield return new WaitForSeconds(TimeBetweenWaves);
            }
        }

        private IEnumerator PerformRadialAttack(CrabbyBastard cb)
        {
            float offset = 0f;
            for (int i = 0; i < NumRadials; i++)
            {
                float angle = offset;
                // Bullets are spaced evenly: eight per ring gives 45°, so the first ring fires at
                // 0, 45 … 315 and the next ring starts at 15 because of the offset.
                float angleIncrement = 360f / BulletsPerRadial;
                cb.PlayBulletSound();
                for (int j = 0; j < BulletsPerRadial; j++)
                {
                    cb.SpawnBullet(angle);
                    angle += angleIncrement;
                }
                offset += 15f;
                yield return new WaitForSeconds(TimeBetweenRadials);
            }
        }

        private IEnumerator PerformSprayAttack(CrabbyBastard cb)
        {
            float time = 0f;
            float angle = MinSprayAngle;
            bool forward = true;
            // The step is the angle range times the fire interval: from -30 to 30 with
            // SprayFireRate 0.1 gives 6°, so one sweep across takes ten shots.
            float inc = (MaxSprayAngle - MinSprayAngle) * SprayFireRate;
            // The inclusive check fires at time 0 and keeps firing until the summed shot intervals
            // pass SprayFireTime.
            while (time <= SprayFireTime)
            {
                cb.PlayBulletSound();
                cb.SpawnBullet(angle);
                if (forward)
                {
                    angle += inc;
                    // An overshoot is clamped to the limit before the sweep reverses, so the
                    // turning angle is fired once.
                    if (angle >= MaxSprayAngle)
                    {
                        angle = MaxSprayAngle;
                        forward = false;
                    }
                }
                else
                {
                    angle -= inc;
                    if (angle <= MinSprayAngle)
                    {
                        angle = MinSprayAngle;
                        forward = true;
                    }
                }
                time += SprayFireRate;
                yield return new WaitForSeconds(SprayFireRate);
            }
        }
    }

    [Serializable]
    public class BulletWaveInfo
    {
        public List<float> Angles;
    }
}
