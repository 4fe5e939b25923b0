/*
 * Turns an enemy's server DTO into the game's runtime form: the constructor copies the scalar
 * stats and rebuilds the wave attacks and attack properties as dictionary lookups. WaveAttackData
 * and AttackProperties hold the per-entry values.
 */
using System.Collections.Generic;
using PouSmashLibrary.Data.Enemy;

namespace Assets.Scripts.DTOs.Enemy
{
    public class Enemy
    {
        public int EnemyId;
        public int EnemyHealth;
        public double EnemyMovementSpeed;
        public int EnemyChiAmount;
        public double EnemyHitPower;
        public double EnemyThrowablePower;
        public bool IsCivilian;
        public bool IsBoss;
        public int Difficulty;
        public int DisplayOrder;
        public Dictionary<int, WaveAttackData> WaveAttackData = new Dictionary<int, WaveAttackData>(); // by wave number
        public Dictionary<int, AttackProperties> AttackProperties = new Dictionary<int, AttackProperties>(); // by attack type

        /// <summary>
        /// Each scalar field copies its DTO value unchanged.
        /// </summary>
        public Enemy(EnemyDTO enemyDto)
        {
            EnemyId = enemyDto.id;
            EnemyHealth = enemyDto.health;
            EnemyMovementSpeed = enemyDto.movementSpeed;
            EnemyChiAmount = enemyDto.chiAmount;
            EnemyHitPower = enemyDto.hitPower;
            EnemyThrowablePower = enemyDto.throwablePower;
            IsCivilian = enemyDto.isCivilian;
            IsBoss = enemyDto.isBoss;
            Difficulty = enemyDto.difficulty;
            DisplayOrder = enemyDto.displayOrder;

            // A null list leaves its dictionary empty rather than failing.
            if (enemyDto.waveAttacks != null)
            {
                foreach (var waveAttack in enemyDto.waveAttacks)
                {
                    // Indexer assignment: a repeated wave number keeps the last entry instead of
                    // throwing as Add would.
                    WaveAttackData[waveAttack.waveNo] = new WaveAttackData
                    {
                        AttackType = waveAttack.attackType,
                        MinPowerUpTime = waveAttack.minPowerUpTime,
                        MaxPowerUpTime = waveAttack.maxPowerUpTime
                    };
                }
            }

            if (enemyDto.attackProperties != null)
            {
                foreach (var attack in enemyDto.attackProperties)
                {
                    // Same rule here: the last entry for an attack type wins.
                    AttackProperties[attack.attackType] = new AttackProperties
                    {
                        ChargeTime = attack.chargeTime,
                        HitMultiplier = attack.hitMultiplier,
                        InterruptCount = attack.interruptCount
                    };
                }
            }
        }
    }

    /// <summary>
    /// Attack type and power-up time range used in one wave, copied from the DTO.
    /// </summary>
    public class WaveAttackData
    {
        public int AttackType;
        public float MinPowerUpTime;
        public float MaxPowerUpTime;
    }

    /// <summary>
    /// Per-attack-type values copied from the DTO: charge time, hit multiplier and interrupt count.
    /// </summary>
    public class AttackProperties
    {
        public float ChargeTime;
        public float HitMultiplier;
        public int InterruptCount;
    }
}
