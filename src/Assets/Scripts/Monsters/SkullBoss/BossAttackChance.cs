/*
 * Serializable pairing of a boss attack state with its relative weight.
 */
using UnityEngine;

namespace Alsatix.Monocles
{
  [System.Serializable]
  public class BossAttackChance
  {
    public SkullBoss.BossState AttackState;
    public int Chance;
  }
}
