/*
 * Drives the game from the island map through popup button handlers and text commands to a freshly
 * started game world, then checks the server user's record, the client's user data and the shown
 * labels against each other after each purchase. Each test starts its own world through StartOnMap
 * with its own server arguments, and Dispose tears that world down. The helpers read the single
 * server user and the popup on top. Press and the waits after clicks give the server's answer time
 * to arrive before assertions run. ClosePopup asserts which popup is on top before closing it, so
 * an unexpected popup fails the next step.
 */
using System;
using System.Linq;
using Assets.Scripts.Game;
using Assets.Scripts.Game.Skills;
using Assets.Scripts.Game.Views;
using Assets.Scripts.Helpers.Utils;
using Assets.Scripts.Navigation;
using Assets.Scripts.Views.Popups;
using Assets.Scripts.Views.Popups.Purchase;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using Xunit;

namespace PouSmash.Tests
{
    // Upgrades, shields, the daily reward and the store, played from the map with the start program's commands
    // against the server stand-in (which takes the prices), the store stand-in (which never pays) and no ads.
    public class UpgradeStoreTests : IDisposable
    {
        /// <summary>
        /// Set by StartOnMap and null until then; Dispose checks for null so a test that threw
        /// before starting does not throw again on disposal.
        /// </summary>
        private GameWorld _world;

        private static Assets.Scripts.PouSmash Game => Assets.Scripts.PouSmash.Instance;

        /// <summary>
        /// Single throws unless the server holds exactly one user, so every read through this also
        /// checks that no second account was created.
        /// </summary>
        private GameServer.User ServerUser => _world.Server.Users.All.Single();

        /// <summary>
        /// Null when no popup is open; the null-conditional keeps the value nullable so tests can
        /// assert that nothing is showing.
        /// </summary>
        private static ContentType? Active => Nav.Popup.ActivePopupView?.ContentType;

        public void Dispose()
        {
            _world?.Dispose();
        }

        private void StartOnMap(string serverArgs)
        {
            // The tutorial step argument comes first on every start, so each world begins at the
            // same step before the test's own chi, level or spell arguments are added.
            _world = GameWorld.Start("--tutorial-step 100 " + serverArgs);
            _world.StartOnMap();
        }

        // A button of one item of a screen's list pressed, and a moment for the server's answer.
        private void Press(Action press)
        {
            press();
            _world.Do("wait 1");
        }

        // The chi the server keeps, the user's currency and the amount shown.
        private void AssertChi(int chi)
        {
            // All three must agree: a mismatch shows a purchase applied on only one side, and the
            // label is compared in the dotted number format the game displays.
            Assert.Equal(chi, ServerUser.Chi);
            Assert.Equal(chi, Game.UserData.UserCurrency.chiEnergy);
            Assert.Equal(chi.ConvertToDottedNumber(), Game.ChiEnergyController.ChiEnergyAmountText.text);
        }

        private T OpenFromUpgradeHub<T>(string button) where T : Component
        {
            // The upgrade hub must be open before its buttons can be clicked, and the wait lets
            // the chosen screen open so the returned component belongs to the new top popup.
            _world.Do("click CommonUIController OnUpgradeButtonClick");
            _world.Do("click UpgradePopupView " + button);
            _world.Do("wait 1");
            return Nav.Popup.ActivePopupView.GetComponent<T>();
        }

        private void ClosePopup(ContentType type)
        {
            // Asserted before closing so that a different popup on top fails the test here instead
            // of being closed unnoticed.
            Assert.Equal(type, Active);
            Nav.Popup.Close(type);
            _world.Do("wait 1");
        }

        [Fact]
        public void ASpellIsBoughtAndUpgradedToItsTopLevelForItsPricesAndWithTooLittleChiTheStoreOpens()
        {
            // Two spells at level 1 (2 x 10), then the upgrades to levels 2, 3 and 4 (50 + 75 + 100): nothing left
            StartOnMap("--chi 245");
            var screen = OpenFromUpgradeHub<SpellScreenView>("OnSpellsButtonClick");
            SpellItemView whirlwind = screen.SpellItemViewList.Single(item => item.SpellType == PlayerSpellTypes.WhirlWind);

            // With no server the purchase fails; the button buys once the server is back.
            _world.StopServer();
            Press(whirlwind.OnAddSpellButtonClick);
            // The failed purchase leaves the chosen amount label at 1.
            Assert.Equal("1", whirlwind.AmountLabel.text);
            _world.StartServer();
            // Raises the chosen amount from 1 to 2, so the next press buys two spells at 10 each:
            // 245 - 20 = 225.
            whirlwind.IncreaseSelectedSpellAmount();
            Press(whirlwind.OnAddSpellButtonClick);
            Assert.Contains("Your spells have been added.", _world.Do("look"));
            Assert.Equal("3", whirlwind.AmountLabel.text);
            Assert.Equal(3, ServerUser.Spells[(int)PlayerSpellTypes.WhirlWind].Amount);
            AssertChi(225);
            // The chi spent counts for the spending achievement.
            Assert.Equal(20, Game.Achievements.OfType<Assets.Scripts.DTOs.SpendResourceAchievement>().Single(a => a.ResourceType == ResourceTypes.ChiEnergy).CurrentProgress);
            ClosePopup(ContentType.Confirm);

            whirlwind.OnInfoButtonClick();
            _world.Do("wait 1");
            Assert.Contains("SpellInfoText=Summons a whirlwind that sweeps the creatures away and stuns them.", _world.Do("look"));
            ClosePopup(ContentType.SpellInfo);

            // The three upgrades cost 50, 75 and 100 in turn, taking the chi from 225 to 175, 100
            // and 0.
            for (int level = 2; level <= 4; level++)
            {
                Press(whirlwind.OnUpgradeSpellButtonClick);
                Assert.Contains($"has been upgraded to level {level}!", _world.Do("look"));
                Assert.Equal(level.ToString(), whirlwind.SpellLevelText.text);
                Assert.Equal(level, ServerUser.Spells[(int)PlayerSpellTypes.WhirlWind].Level);
                ClosePopup(ContentType.Confirm);
            }
            AssertChi(0);
            // Level 4 is the top level, so the upgrade button is disabled and relabelled.
            Assert.False(whirlwind.UpgradeButton.interactable);
            Assert.Equal("MAX LEVEL", whirlwind.UpgradeButtonText.text);

            // With 0 chi the add button opens the shop instead of buying, and the server's amount
            // stays at 3.
            Press(whirlwind.OnAddSpellButtonClick);
            Assert.Equal(ContentType.Shop, Active);
            Assert.Equal(3, ServerUser.Spells[(int)PlayerSpellTypes.WhirlWind].Amount);
        }

        [Fact]
        public void ASkillIsUpgradedForItsPriceAndWithTooLittleChiTheInsufficientFundsPopupOpens()
        {
            // Level 2 of the first chakra's skill costs 80, level 3 then 120
            StartOnMap("--chi 100");
            var screen = OpenFromUpgradeHub<SkillScreenView>("OnSkillsButtonClick");
            // The skill screen lists one item per target level; Single also asserts that each
            // level appears only once.
            SkillUpgradeItem toLevel2 = screen.SkillUpgradeItems.Single(item => item.SkillLevel == 2);
            SkillUpgradeItem toLevel3 = screen.SkillUpgradeItems.Single(item => item.SkillLevel == 3);

            // 100 - 80 leaves 20 chi.
            Press(toLevel2.OnUpgradeButtonClick);

            Assert.Contains("Sand Storm has been upgraded to level 2!", _world.Do("look"));
            Assert.Equal(2, ServerUser.Skills[(int)PlayerSkillTypes.Sand].Level);
            Assert.Equal(2, Game.UserData.UserSkills[PlayerSkillTypes.Sand].level);
            Assert.Equal("2", screen.SkillLevelText.text);
            AssertChi(20);
            ClosePopup(ContentType.Confirm);

            // Level 3 costs 120, more than the 20 left, so the insufficient funds popup opens and
            // neither the level nor the chi changes.
            Press(toLevel3.OnUpgradeButtonClick);
            Assert.Equal(ContentType.InsufficientFundsPopup, Active);
            Assert.Equal(2, ServerUser.Skills[(int)PlayerSkillTypes.Sand].Level);
            AssertChi(20);
        }

        [Fact]
        public void TheAuraIsUpgradedToItsTopLevelForItsPricesAndTheNextLevelsBaseHasItsHealth()
        {
            // Levels 2 to 7 cost 60 * (level - 1): 1260 in all (the achievement for spending 500 chi gives 50 back)
            StartOnMap("--chi 1260");
            var aura = OpenFromUpgradeHub<AuraUpgradePopupView>("OnAuraButtonClick");

            // The six upgrades cost 60, 120, 180, 240, 300 and 360, which sum to 1260 and leave 0,
            // plus the 50 the spending achievement returns.
            for (int level = 2; level <= 7; level++)
            {
                Press(aura.OnUpgradeButtonClick);
                Assert.Contains("Your base now has 50 more health.", _world.Do("look"));
                Assert.Equal(level, ServerUser.HomeBaseLevel);
                Assert.Equal(level.ToString(), aura.CurrentUpgradeLevelText.text);
                ClosePopup(ContentType.Confirm);
            }
            AssertChi(50);
            Assert.False(aura.UpgradeButton.interactable);
            Assert.Equal("MAX LEVEL", aura.UpgradeAuraButtonText.text);
            // The aura popup and the hub beneath it are both closed before one shared wait, so the
            // map is reachable for PlayFromMap.
            Nav.Popup.Close(ContentType.BaseUpgrade);
            Nav.Popup.Close(ContentType.Upgrade);
            _world.Do("wait 1");

            _world.PlayFromMap("LevelItem_1");
            // The six upgrades of 50 each account for 300 of the 550 health shown at level start.
            Assert.Contains("base health 550", _world.Do("look"));
        }

        [Fact]
        public void AShieldBoughtWithChiTakesTheNextLevelsHitsUntilItBreaksAndTheBaseBarReturns()
        {
            StartOnMap("--chi 100");
            var shields = OpenFromUpgradeHub<ShieldScreenPopupView>("OnShieldButtonClick");
            ShieldItemView silver = shields.ShieldItemsList.Single(item => item.ShieldType == 2);
            ShieldItemView golden = shields.ShieldItemsList.Single(item => item.ShieldType == 3);

            // 100 - 60 leaves 40 chi, and the server stores the shield type 2 at index 1.
            Press(silver.BuyButtonClick);
            Assert.Contains("You bought the Silver Shield!", _world.Do("look"));
            Assert.Equal(2, ServerUser.ShieldTypes[1]);
            AssertChi(40);
            ClosePopup(ContentType.Confirm);

            // Buying an owned shield again is refused with an error popup and no charge.
            Press(silver.BuyButtonClick);
            Assert.Contains("ErrorText=You already own this shield.", _world.Do("look"));
            ClosePopup(ContentType.ErrorPopup);

            // With no ads the ad button is only disabled; the owned shield and the chi stay as
            // they were.
            Press(golden.BuyShieldWithAd);
            Assert.False(golden.ButtonBuyShieldWithAd.interactable);
            Assert.Equal(2, ServerUser.ShieldTypes[1]);
            AssertChi(40);
            Nav.Popup.Close(ContentType.Shield);
            Nav.Popup.Close(ContentType.Upgrade);
            _world.Do("wait 1");

            _world.PlayFromMap("LevelItem_1");
            ShieldView shield = Game.GamePanelView.ShieldView;
            var baseHealth = Game.CommonUiController.BaseHealthController;
            Assert.True(shield.ShieldHealthController.gameObject.activeInHierarchy);
            // Waits up to 60 seconds for the first hit, stopping as soon as the shield's remaining
            // health moves off 200.
            for (int i = 0; i < 60 && shield.CurrentShield.RemainingHealth == 200; i++)
                _world.Do("wait 1");
            // A partly filled bar shows the hit landed on the shield, while the base health is
            // still at its maximum.
            Assert.InRange(shield.ShieldHealthController.ShieldHealthBar.fillAmount, 0.01f, 0.99f);
            Assert.Equal(baseHealth.MaxBaseHealthAmount, baseHealth.CurrentBaseHealth);

            // Waits up to 120 seconds for the shield to break.
            for (int i = 0; i < 120 && shield.IsShieldAlive; i++)
                _world.Do("wait 1");
            Assert.False(shield.IsShieldAlive);
            Assert.False(shield.ShieldHealthController.gameObject.activeInHierarchy);
            Assert.True(baseHealth.gameObject.activeInHierarchy);
            // Once the shield is gone, hits reach the base, so its health must fall below the
            // maximum within 60 seconds.
            for (int i = 0; i < 60 && baseHealth.CurrentBaseHealth == baseHealth.MaxBaseHealthAmount; i++)
                _world.Do("wait 1");
            Assert.True(baseHealth.CurrentBaseHealth < baseHealth.MaxBaseHealthAmount);
        }

        [Fact]
        public void TheDailyRewardIsClaimedOnceADay()
        {
            StartOnMap("--chi 100");

            // Returning to the map opens the daily reward popup while it is unclaimed for the day.
            _world.ReturnToIslandMap();
            Assert.Equal(ContentType.DailyReward, Active);
            // With no server the claim fails, and the button claims again once it is back.
            _world.StopServer();
            _world.Do("click DailyRewardPopupView OnDailyRewardButtonClick");
            _world.Do("wait 3");
            Assert.Equal(ContentType.DailyReward, Active);
            // The claim button is still listed, so the same popup can retry.
            Assert.Contains("buttons: ClaimButton,", _world.Do("look"));
            _world.StartServer();
            _world.Do("click DailyRewardPopupView OnDailyRewardButtonClick");
            _world.Do("wait 3");
            Assert.Null(Active);
            // The claim adds 10: 100 becomes 110.
            AssertChi(110);

            // A second return the same day opens no popup and leaves the chi at 110.
            _world.ReturnToIslandMap();
            Assert.Null(Active);
            AssertChi(110);
        }

        [Fact]
        public void TheStoreListsItsProductsItsOffersFailUnpaidAndNoRewardedAdGrantsAnything()
        {
            StartOnMap("--chi 100 --levels-passed 17 --spells 20");
            // Read before the offer so the count can be compared after the failed purchase.
            int iceFreezes = Game.UserData.UserSpells[PlayerSpellTypes.IceFreeze].amount;

            _world.Do("click MapPanelView ShowStoreScreen");
            _world.Do("wait 2");
            string store = _world.Do("look");
            // The look output lists each product by its text fields, so name and price are matched
            // together.
            Assert.Contains("NameText=Chi Pack 1; PriceText=$0.01", store);
            Assert.Contains("NameText=Special Offer 1; PriceText=$0.01", store);
            var watchAndWin = Nav.Popup.ActivePopupView.GetComponentInChildren<Button_Store_WatchAndWin>();
            // No rewarded ad is available, so the button is disabled and the chi stays at 100.
            Press(watchAndWin.OnWatchAndWinButtonClicked);
            Assert.False(watchAndWin.ButtonWatchAndWin.interactable);
            AssertChi(100);
            Nav.Popup.Close(ContentType.Store);
            _world.Do("wait 1");

            // The level-start offer of level 17 on its fifth start
            for (int i = 0; i < 4; i++)
                Game.UserData.SetSameLevelStartAmount(17);
            // The starts are recorded directly in user data, so only this click is a played start.
            _world.Do("click CommonUIController OnSmashButtonClick");
            _world.Do("click GameTypeSelectionPopupView OnCampaignButtonClick");
            _world.Do("wait 2");
            _world.Do("click LevelItem_17 OnLevelItemClick");
            _world.Do("wait 3");
            Assert.Equal(ContentType.LevelStartSinglePurchasePopup, Active);
            Assert.Contains("NameText=SPECIAL OFFER 1", _world.Do("look"));
            // The store never pays, so the purchase fails with an error and neither chi nor ice
            // freezes change.
            _world.Do("click SinglePurchasePopupView OnBuyButtonPressed");
            _world.Do("wait 3");
            Assert.Contains("ErrorText=The purchase of SPECIAL OFFER 1 failed.", _world.Do("look"));
            AssertChi(100);
            Assert.Equal(iceFreezes, Game.UserData.UserSpells[PlayerSpellTypes.IceFreeze].amount);

            // The single-spell offer after a lost level, once a spell has been cast 20 times
            ClosePopup(ContentType.ErrorPopup);
            // Closes whatever popups follow the error until spell selection opens, giving up after
            // 10 tries.
            for (int i = 0; i < 10 && Active != ContentType.SpellSelection; i++)
            {
                if (Active != null)
                    Nav.Popup.Close(Active.Value);
                _world.Do("wait 1");
            }
            // Puts the spell from the second slot into the left container, the one cast twenty
            // times below.
            _world.Do("drag SpellSlotItem2 SpellContainer_Left");
            _world.Do("click SpellSelectionPopupView ClosePopup");
            _world.WaitFor(() => GamePanelView.CurrentGameState == GameStates.InGame);
            // Five starts later the level-start offer opens again (the fifth a restart from the pause menu).
            for (int i = 0; i < 4; i++)
                Game.UserData.SetSameLevelStartAmount(17);
            _world.Do("click CommonUIController OnPauseButtonClick");
            _world.Do("wait 1");
            _world.Do("click PausePopupView OnRestartButtonClick");
            // The restart is the fifth recorded start, so the offer opens again; the wait allows
            // up to 10 seconds.
            _world.WaitFor(() => Active == ContentType.LevelStartSinglePurchasePopup, 10f);
            Assert.Contains("NameText=SPECIAL OFFER 1", _world.Do("look"));
            // Closes the offer and any other popup until the game is running again, for at most 10
            // tries.
            for (int i = 0; i < 10 && GamePanelView.CurrentGameState != GameStates.InGame; i++)
            {
                if (Active != null)
                    Nav.Popup.Close(Active.Value);
                _world.Do("wait 1");
            }
            for (int i = 0; i < 20; i++)
                _world.Do("click SpellContainer_Left OnSpellSlotClick");
            // Raising every enemy's hit power to 1000 makes the base fall quickly, so the level is
            // lost.
            foreach (var enemy in Game.Enemies.Values)
                enemy.EnemyHitPower = 1000;
            _world.WaitFor(() => Active == ContentType.GameOver);
            // With no ads the watch-ad choice does not revive the game, which stays in AfterGame
            // with the single-spell offer open.
            _world.Do("click GameOverPopupView OnWatchAdButtonClick");
            _world.Do("wait 8");
            Assert.Equal(GameStates.AfterGame, GamePanelView.CurrentGameState);
            Assert.Equal(ContentType.SingleSpellPurchasePopup, Active);
            _world.Do("click SingleSpellPurchasePopupView OnBuyButtonPressed");
            _world.Do("wait 3");
            Assert.Equal(ContentType.ErrorPopup, Active);
            // The failed purchase leaves the bomb spell at level 1 on the server.
            Assert.Equal(1, ServerUser.Spells[(int)PlayerSpellTypes.Bomb].Level);
            AssertChi(100);
        }
    }
}
