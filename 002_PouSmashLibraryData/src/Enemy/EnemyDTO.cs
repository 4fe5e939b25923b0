/*
 * Defines plain data records for enemies: EnemyDTO carries stats and flags plus two arrays,
 * per-wave attack entries and per-attack-type properties. Those arrays are linked only by a shared
 * int attackType value, and nothing in these classes checks that the two sides match.
 */
namespace PouSmashLibrary.Data.Enemy
{
    public class EnemyDTO
    {
        public int id;
        public int health;
        public double movementSpeed;
        public int chiAmount;
        public double hitPower;
        public double throwablePower;
        /// <summary>
        /// isCivilian and isBoss are separate flags, so one record can set both.
        /// </summary>
        public bool isCivilian;
        public bool isBoss;
        public int difficulty;
        public int displayOrder;
        public EnemyWaveAttackDTO[] waveAttacks;
        public EnemyAttackPropertyDTO[] attackProperties;

        #region not implemented

        private string name;
        private string code;
        
        private int acceleration;
        private int deceleration;
        private int walkingSpeed;
        private int runningSpeed;

        #endregion
    }

    // A boss's attack in one wave of its level
    public class EnemyWaveAttackDTO
    {
        public int waveNo;
        public int attackType;
        public float minPowerUpTime;
        public float maxPowerUpTime;
    }

    // A boss's attack of one type (anger level)
    public class EnemyAttackPropertyDTO
    {
        public int attackType;
        public float chargeTime;
        public float hitMultiplier;
        public int interruptCount;
    }
}
