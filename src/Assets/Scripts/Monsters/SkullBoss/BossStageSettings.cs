/*
 * Tuning for one health band of the skull boss, plus a weighted random pick of the next attack.
 * Init must run before GetAttack, because it caches the sum of the weights.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Alsatix.Monocles
{
  [Serializable]
  public class BossStageSettings
  {
    public List<BossAttackChance> AttackOdds;
    public Vector2 HealthPercRange;
    public float IdleTime;
    public float LaserRotationRate;
    public string Name;
    public int OrbSpawnCount;
    public int SkullShieldCount;
    public float SkullShieldSpinTime;
    public float Speed;

    private int _totalChance;

    public void Init()
    {
      _totalChance = 0;
      foreach (BossAttackChance attack in AttackOdds)
      {
        _totalChance += attack.Chance;
      }
    }

    public bool IsValidForHealth(float perc)
    {
      return perc >= HealthPercRange.x && perc <= HealthPercRange.y;
    }

    public SkullBoss.BossState GetAttack()
    {
      // Draws a number below the weight total and walks the list, subtracting each weight in turn.
      // For example, weights 2 and 3 with a draw of 3 skip the first entry (3-2=1) and return the
      // second.
      int index = UnityEngine.Random.Range(0, _totalChance);
      foreach (BossAttackChance attack in AttackOdds)
      {
        if (index < attack.Chance)
        {
          return attack.AttackState;
        }
        index -= attack.Chance;
      }

      // When all weights are zero, no entry matches and the first attack is returned.
      return AttackOdds[0].AttackState;
    }
  }
}
