/*
 * Heals the player's base with a spell charge. UseSpell returns early when there are not enough
 * charges or when the user has a shield. Otherwise it runs base.UseSpell and then
 * UseSpellWithoutRequest. That method reads the heal amount from the spell stats for the user's
 * current heal level, spends one charge, refreshes the label, adds the health, stamps the
 * last-used time and fires the used event. OnUseSpellRequestFinished does the same work as a
 * handler for an HTTP reply, but only on status 200. The level id sent with the event is 1000 in
 * DailySurvival and the current level's id otherwise.
 */
using System;
using BestHTTP;
using PouSmashLibrary.Data.Helpers;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.Game.Spells
{
    public class HealPlayer : SpellItem
    {
        /// <summary>
        /// Each UseSpellWithoutRequest call overwrites this value from the level's stats, so a
        /// value set in the inspector does not last past the first cast.
        /// </summary>
        public float HealAmount;

        private void OnEnable()
        {
            SetSpellAmountLabel();
        }

        public override void UseSpell()
        {

            // While a shield is active, the cast does nothing at all: no charge is spent and no
            // event is fired.
            if (!CheckSpellAmountIsEnough() || _pouSmash.UserData.DoesUserHaveShield())
            {
                return;
            }
            
            base.UseSpell();
            UseSpellWithoutRequest();
        }

        private void OnUseSpellRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            if (response.StatusCode == 200)
            {
                Debug.LogError(SpellType+"OnUseSpellRequestFinished SUCCESSFUL!!!");

                // The count is checked again here, so the charge total never goes below zero if
                // the reply arrives after the charges have run out.
                if (GetSpellAmount() > 0)
                {
                    DecreaseSpellAmount();
                    SetSpellAmountLabel();
                    PouSmash.Instance.CommonUiController.BaseHealthController.DecreaseOrIncreasePlayerHealth(HealAmount, true);
                    _pouSmash.UserData.UserSpells[SpellType].lastUsedTime = DateTime.UtcNow;
                }
            }
            else
            {
                Debug.LogError("OnUseSpellRequestFinished FAILED !!!!!");
            }
            // The event fires on both success and failure, and its flag is true only when the
            // status was 200.
            FireSpellIsUsedEvent(response.StatusCode == 200, PlayerSpellTypes.HealPlayer, _pouSmash.UserData.UserSpells[SpellType].level, GamePanelView.CurrentGameType == PouSmashLibrary.Data.Helpers.Enums.GameTypes.DailySurvival ? 1000 : _pouSmash.LevelController.CurrentLevel.id);
        }

        public void UseSpellWithoutRequest()
        {
            var level = PouSmash.Instance.UserData.UserSpells[PlayerSpellTypes.HealPlayer].level;
            var stat = PouSmash.Instance.Spells[PlayerSpellTypes.HealPlayer].SpellStats[level].effectModifier1;
            var effectTime = PouSmash.Instance.Spells[PlayerSpellTypes.HealPlayer].SpellStats[level].effectModifier2;
            var maxHealAmount = PouSmash.Instance.CommonUiController.BaseHealthController.MaxBaseHealthAmount;
            // The heal comes from effectModifier2 cut to a whole number. For example, a value of
            // 25.7 heals 25.
            HealAmount = (int) effectTime;
            
            // The charge check is repeated because this public method can be called directly. With
            // no charges, nothing happens and no event fires.
            if (CheckSpellAmountIsEnough())
            {
                DecreaseSpellAmount();
                SetSpellAmountLabel();
                PouSmash.Instance.CommonUiController.BaseHealthController.DecreaseOrIncreasePlayerHealth(HealAmount, true);
                _pouSmash.UserData.UserSpells[SpellType].lastUsedTime = DateTime.UtcNow;
                FireSpellIsUsedEvent(true, PlayerSpellTypes.HealPlayer, _pouSmash.UserData.UserSpells[SpellType].level, GamePanelView.CurrentGameType == PouSmashLibrary.Data.Helpers.Enums.GameTypes.DailySurvival ? 1000 : _pouSmash.LevelController.CurrentLevel.id);
            }
        }
    }
}
