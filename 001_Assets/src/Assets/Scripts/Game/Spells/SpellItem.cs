/*
 * Reads and changes one spell's amount in the game panel's amount table, and mirrors each decrease
 * into the user's own spell data. Prices and upgrade costs are read from the spell stats by level.
 * The use, purchase and upgrade requests are wrapped around LogicRequestHelper. Subclasses
 * override UseSpell and Initialize; the base UseSpell only sends the use request with no callback.
 * SpellIsUsedEvent is static, so its subscribers hear the reports of every spell item.
 */
using System;
using Assets.Scripts.Helpers.Requests.Logic;
using BestHTTP;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Game.Spells
{
    /// <summary>
    /// Base of the in-game spells and of the spell views: the user's amount and level of one spell and its requests.
    /// </summary>
    public class SpellItem : MonoBehaviour
    {
        // Success, spell, spell level, level id (1000 in survival)
        public static event Action<bool, PlayerSpellTypes, int, int> SpellIsUsedEvent;

        public PlayerSpellTypes SpellType;
        public Text AmountLabel;

        /// <summary>
        /// These levels are set at run time and used as keys into the spell's stats table.
        /// </summary>
        [HideInInspector] public byte CurrentSpellLevel;
        [HideInInspector] public byte MaxLevelOfSpell;
        [HideInInspector] public byte NextLevel;

        protected PouSmash _pouSmash => PouSmash.Instance;

        /// <summary>
        /// Tells the server a spell was used; the subclasses cast it.
        /// </summary>
        public virtual void UseSpell()
        {
            SendUseSpellRequest(null);
        }

        public virtual void Initialize()
        {
            SetSpellAmountLabel();
        }

        public int GetSpellAmount()
        {
            int amount;
            // A spell missing from the table counts as 0, so it is never enough.
            return _pouSmash.GamePanelView.SpellAmountDict.TryGetValue(SpellType, out amount) ? amount : 0;
        }

        public bool CheckSpellAmountIsEnough()
        {
            return GetSpellAmount() > 0;
        }

        public void DecreaseSpellAmount()
        {
            if (!CheckSpellAmountIsEnough())
            {
                return;
            }

            // Both counts drop by one, but the user data count only while it is above 0, so it
            // never goes below zero.
            _pouSmash.GamePanelView.SpellAmountDict[SpellType]--;

            if (_pouSmash.UserData.UserSpells.ContainsKey(SpellType) && _pouSmash.UserData.UserSpells[SpellType].amount > 0)
            {
                _pouSmash.UserData.UserSpells[SpellType].amount--;
            }
        }

        public void SetSpellAmountLabel()
        {
            if (AmountLabel != null)
            {
                AmountLabel.text = GetSpellAmount().ToString();
            }
        }

        public bool CheckSpellPriceIsAffordable(int amount)
        {
            // The total is the purchase cost at the current level times the amount; for example,
            // 50 * 3 = 150.
            return _pouSmash.UserData.CheckCostIsAffordable(_pouSmash.Spells[SpellType].SpellStats[CurrentSpellLevel].purchaseCost * amount);
        }

        public bool CheckSpellUpgradePriceIsAffordable()
        {
            // Affordable only if the next level is within the maximum, has stats and has an
            // upgrade cost the user can pay; && keeps the stats lookup from running when the key
            // is missing.
            return NextLevel <= MaxLevelOfSpell && _pouSmash.Spells[SpellType].SpellStats.ContainsKey(NextLevel)
                && _pouSmash.UserData.CheckCostIsAffordable(_pouSmash.Spells[SpellType].SpellStats[NextLevel].upgradeCost);
        }

        public void SendUseSpellRequest(OnRequestFinishedDelegate actionToInvoke)
        {
            LogicRequestHelper.UseSpell(SpellType, actionToInvoke);
        }

        public void SendAddSpellRequest(int amount, OnRequestFinishedDelegate actionToInvoke)
        {
            LogicRequestHelper.PurchaseSpell(SpellType, amount, actionToInvoke);
        }

        public void SendUpgradeSpellRequest(OnRequestFinishedDelegate actionToInvoke)
        {
            LogicRequestHelper.UpgradeSpell(SpellType, actionToInvoke);
        }

        public void FireSpellIsUsedEvent(bool isSuccessful, PlayerSpellTypes spellType, int spellLevel, int levelId)
        {
            if (SpellIsUsedEvent != null)
            {
                SpellIsUsedEvent(isSuccessful, spellType, spellLevel, levelId);
            }
        }
    }
}
