/*
 * Fills one enemy entry on a character info screen. It looks up the localized name, description,
 * range-attack and ability texts using keys built from the enemy type's integer value. The
 * portrait comes from the shared sprite handler, and the damage, chi and range stats come from the
 * PouSmash.Enemies entry for that type. Bosses hide the chi stat and show an averaged range-attack
 * figure instead of a throwable power.
 */
using I2.Loc;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Game.Views
{
    public class CharacterInfoItemView : MonoBehaviour
    {
        public Text EnemyNameText;

        public Text EnemyDescText;

        public Text EnemyDamageStatText;

        public Text EnemyRangeAttackStatText;

        public Text EnemyChiStatText;

        public GameObject RangeAttackStatObject;

        public GameObject ChiStatObject;

        public Text EnemyRangeAttackText;

        public Text EnemyAbilityText;

        public Image ChackraImageOnBackground;

        public Image CharacterImage;

        public Slider CharacterChiAmountSlider;

        public Slider CharacterDamageAmountSlider;

        [HideInInspector]
        public EnemyType EnemyType;

        /// <summary>
        /// Resolves the singleton on every access instead of caching it.
        /// </summary>
        private PouSmash _pouSmash => PouSmash.Instance;

        public void InitEnemyInfoItem(EnemyType enemyType, string imageString, Sprite chakraIconOnBackground, Sprite chakraIconAtCorner)
        {
            EnemyType = enemyType;

            // The name is upper-cased with the user's culture, so casing follows that locale's
            // rules.
            EnemyNameText.text = LocalizationManager.GetTranslation($"Game_Enemy_Name_{(int)enemyType}").ToUpper(PouSmash.UserCultereInfo);

            EnemyDescText.text = LocalizationManager.GetTranslation($"Game_Enemy_Desc_{(int)enemyType}");

            CharacterImage.sprite = _pouSmash.GeneralSpriteHandler.GetCharacterWithType(enemyType);

            ChackraImageOnBackground.sprite = chakraIconOnBackground;

            // A null range-attack translation means the enemy has no range attack: the text falls
            // back to "-" and the stat row is hidden.
            var rangeAttackText = LocalizationManager.GetTranslation($"Game_Enemy_RangeAttack_{(int)enemyType}");
            var abilityText = LocalizationManager.GetTranslation($"Game_Enemy_Ability_{(int)enemyType}");

            EnemyRangeAttackText.text = rangeAttackText ?? "-";
            EnemyAbilityText.text = abilityText;

            RangeAttackStatObject.SetActive(rangeAttackText != null);
            // Every lookup here indexes Enemies by this type, so the type must be present in that
            // table.
            ChiStatObject.SetActive(!_pouSmash.Enemies[enemyType].IsBoss);

            EnemyChiStatText.text = _pouSmash.Enemies[enemyType].EnemyChiAmount.ToString();

            EnemyDamageStatText.text = _pouSmash.Enemies[enemyType].EnemyHitPower.ToString();

            if (_pouSmash.Enemies[enemyType].IsBoss)
            {
                // The boss range stat is the mean of HitMultiplier × 10 over all attack
                // properties, truncated to an int. For example, multipliers 1.5 and 2.0 give (15 +
                // 20) / 2 = 17.5, which is shown as 17.
                double rangeAttackHitAmount = 0;
                foreach (var attackProperty in _pouSmash.Enemies[enemyType].AttackProperties)
                {
                    rangeAttackHitAmount += attackProperty.Value.HitMultiplier * 10;
                }
                rangeAttackHitAmount /= _pouSmash.Enemies[enemyType].AttackProperties.Count;
                EnemyRangeAttackStatText.text = ((int)rangeAttackHitAmount).ToString();
            }
            else
            {
                EnemyRangeAttackStatText.text = _pouSmash.Enemies[enemyType].EnemyThrowablePower.ToString();
            }
        }
    }
}
