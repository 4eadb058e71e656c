/*
 * Holds a weighted list of attacks, an AttackTime value and the HealthRange fraction in which
 * these settings apply; Init totals the weights and GetAttack picks one by a weighted roll.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Alsatix.Monocles
{
    [Serializable]
    public class CrabbyAttackSettings
    {
        public List<AttackTypeInfo> Attacks;
        public float AttackTime;

        public Vector2 HealthRange;

        private int _totalChance;

        /// <summary>
        /// Must run before GetAttack, and again whenever Attacks changes, so that the total matches
        /// the list.
        /// </summary>
        public void Init()
        {
            _totalChance = 0;
            foreach(AttackTypeInfo info in Attacks)
            {
                _totalChance += info.Chance;
            }
        }

        public bool IsValidForHealth(float perc)
        {
            // Both ends of the range are inclusive.
            return perc >= HealthRange.x && perc <= HealthRange.y;
        }

        public AttackTypes GetAttack()
        {
            // Weighted pick: chances 3 and 1 total 4, and Unity's int Range returns 0 to 3, so
            // rolls 0 to 2 choose the first attack and 3 chooses the second; Attacks[0] is
            // returned if no entry matched.
            int roll = UnityEngine.Random.Range(0, _totalChance);
            foreach(AttackTypeInfo info in Attacks)
            {
                if (roll < info.Chance)
                    return info.Attack;
                roll -= info.Chance;
            }
            return Attacks[0].Attack;
        }
    }

    [Serializable]
    public class AttackTypeInfo
    {
        public AttackTypes Attack;
        public int Chance;
    }
}
