/*
 * Drives one store purchase from start to finish. The test instance starts the game world, puts
 * the user on the map and records each purchase success or failure event as a string. The test
 * opens the store popup and finds the item by its translated name. It marks the next purchase as
 * paid and presses buy. It then checks the recorded results, the chi balance and the server user's
 * bought products. Dispose tears the world down after each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.DTOs;
using Assets.Scripts.Game.Purchases;
using Assets.Scripts.Navigation;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace PouSmash.Tests
{
    // A purchase through the store screen over the store stand-in, with the Game scene of the start program and its
    // server stand-in (GameWorld), a logged-in user on the map.
    public class ServicesTests : IDisposable
    {
        private readonly GameWorld _world = GameWorld.Start("--tutorial-step 100");
        private readonly List<string> _purchaseResults = new List<string>();

        private static Assets.Scripts.PouSmash Game => Assets.Scripts.PouSmash.Instance;

        public ServicesTests()
        {
            _world.StartOnMap();
            // The handlers go on the running game's controller, so the list only holds results
            // raised after this constructor ran.
            Game.PurchaseController.PurchaseItemSuccessful += (productId, transactionId, receipt, currency, amount) => _purchaseResults.Add("Successful " + productId);
            Game.PurchaseController.PurchaseItemFailed += productId => _purchaseResults.Add("Failed " + productId);
        }

        public void Dispose()
        {
            _world.Dispose();
        }

        [Fact]
        public void APurchaseTheStorePaysIsValidatedAndGrantsItsChi()
        {
            PurchaseItem pack = OpenStoreAt(ProductTypes.Pack1, out StoreProductDTO product);
            int chi = Game.ChiEnergyController.CurrentChiEnergyAmount;

            // Marking the purchase as paid has to happen before the button press, so that it
            // applies to the purchase that OnBuyButtonPressed starts.
            StandardPurchasingModule.PayNextPurchaseForTest();
            pack.OnBuyButtonPressed();
            // Two seconds of engine time let the purchase and its validation finish before the
            // assertions.
            Engine.Run(2f);

            // The list must hold exactly one entry: a success for this product and no failure.
            Assert.Equal(new[] { "Successful " + product.GetProductId() }, _purchaseResults);
            Assert.Equal(chi + product.GetChiAmount(), Game.ChiEnergyController.CurrentChiEnergyAmount);
            Assert.Contains(ProductTypes.Pack1, _world.Server.Users.All.Single().BoughtProducts);
        }

        // Opens the store as the map's store button does and returns the item selling the product.
        private static PurchaseItem OpenStoreAt(ProductTypes productType, out StoreProductDTO product)
        {
            Nav.Popup.Open(ContentType.Store);
            Engine.Run(2f);
            Assert.True(Game.PurchaseController.IsInitialized());

            product = Game.PurchaseController.PurchasableProductsDict[productType].StoreProduct;
            string name = I2.Loc.LocalizationManager.GetTranslation("Common_Store_Product_" + productType);
            // First throws if no item's name text equals the translated name, which fails the
            // test.
            return Nav.Popup.Definitions[ContentType.Store].GetComponentsInChildren<PurchaseItem>()
                .First(item => item.NameText.text == name);
        }
    }
}
