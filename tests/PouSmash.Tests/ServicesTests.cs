using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.DTOs;
using Assets.Scripts.Game.Controllers;
using Assets.Scripts.Game.Purchases;
using Assets.Scripts.Navigation;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace PouSmash.Tests
{
    // Purchases through the store screen over the store stand-in, and an achievement reached in a level, with the
    // Game scene of the start program and its server stand-in (GameWorld), a logged-in user on the map.
    public class ServicesTests : IDisposable
    {
        private readonly GameWorld _world = GameWorld.Start("--tutorial-step 100");
        private readonly List<string> _purchaseResults = new List<string>();

        private static Assets.Scripts.PouSmash Game => Assets.Scripts.PouSmash.Instance;

        public ServicesTests()
        {
            _world.StartOnMap();
            Game.PurchaseController.PurchaseItemSuccessful += (productId, transactionId, receipt, currency, amount) => _purchaseResults.Add("Successful " + productId);
            Game.PurchaseController.PurchaseItemFailed += productId => _purchaseResults.Add("Failed " + productId);
        }

        public void Dispose()
        {
            _world.Dispose();
        }

        [Fact]
        public void APurchaseTheStoreDoesNotPayFailsAndGivesNoChi()
        {
            PurchaseItem pack = OpenStoreAt(ProductTypes.Pack1, out StoreProductDTO product);
            int chi = Game.UserData.UserCurrency.chiEnergy;

            pack.OnBuyButtonPressed();
            Engine.Run(2f);

            Assert.Equal(new[] { "Failed " + product.GetProductId() }, _purchaseResults);
            Assert.Equal(chi, Game.UserData.UserCurrency.chiEnergy);
            Assert.Equal(chi, Game.ChiEnergyController.CurrentChiEnergyAmount);
        }

        [Fact]
        public void APurchaseTheStorePaysIsValidatedAndGrantsItsChi()
        {
            PurchaseItem pack = OpenStoreAt(ProductTypes.Pack1, out StoreProductDTO product);
            int chi = Game.ChiEnergyController.CurrentChiEnergyAmount;

            StandardPurchasingModule.PayNextPurchaseForTest();
            pack.OnBuyButtonPressed();
            Engine.Run(2f);

            Assert.Equal(new[] { "Successful " + product.GetProductId() }, _purchaseResults);
            Assert.Equal(chi + product.GetChiAmount(), Game.ChiEnergyController.CurrentChiEnergyAmount);
            Assert.Contains(ProductTypes.Pack1, _world.Server.Users.All.Single().BoughtProducts);
        }

        [Fact]
        public void AnAchievementWhoseGoalIsReachedInALevelIsCompletedAndItsRewardPaid()
        {
            var achievements = Game.AchievementController;
            ProgressAchievement achievement = Game.Achievements.OfType<ProgressAchievement>()
                .First(a => a.LevelResult == LevelResults.Succeeded && a.LevelId > 0 && !achievements.IsAchievementUnlocked(a));
            int chi = Game.UserData.UserCurrency.chiEnergy;

            // What LevelController raises when the level is played and won
            LevelController.LevelStarted(EpisodeTypes.FirstChakra, achievement.LevelId);
            LevelController.LevelCompleted(LevelResults.Succeeded, EpisodeTypes.FirstChakra, achievement.LevelId, 3, 0, 100, 60f, false);

            Assert.True(achievements.IsAchievementsCompletedInLevel());
            bool continued = false;
            achievements.UnlockAchievementsCompletedInLevel(true, () => continued = true);
            Engine.Run(2f);

            Assert.True(continued);
            Assert.True(achievements.IsAchievementUnlocked(achievement));
            Assert.False(achievements.IsAchievementsProgressedInLevel());
            Assert.Equal(chi + achievement.Reward.Amount, Game.UserData.UserCurrency.chiEnergy);
            Assert.True(_world.Server.Users.All.Single().Achievements[achievement.AchievementId].IsClaimed);
        }

        // Opens the store as the map's store button does and returns the item selling the product.
        private static PurchaseItem OpenStoreAt(ProductTypes productType, out StoreProductDTO product)
        {
            Nav.Popup.Open(ContentType.Store);
            Engine.Run(2f);
            Assert.True(Game.PurchaseController.IsInitialized());

            product = Game.PurchaseController.PurchasableProductsDict[productType].StoreProduct;
            string name = I2.Loc.LocalizationManager.GetTranslation("Common_Store_Product_" + productType);
            return Nav.Popup.Definitions[ContentType.Store].GetComponentsInChildren<PurchaseItem>()
                .First(item => item.NameText.text == name);
        }
    }
}
