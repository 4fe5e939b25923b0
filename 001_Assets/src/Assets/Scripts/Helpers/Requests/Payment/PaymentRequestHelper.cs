/*
 * Sends store-related calls to the server. PurchasePackApple and PurchasePackGoogle build a
 * VelleLor POST carrying the device id and send it at GalmeRa.Critical. The two coroutines use
 * UnityWebRequest directly and must be run by the caller. PurchasePackUnity posts the receipt,
 * product type, localized price and currency code. CheckProductsEligibility posts the
 * one-time-only product types and returns the eligible ones. Both coroutines read the user id from
 * PouSmash.Instance, so user data must be loaded first.
 */
using BestHTTP;
using Newtonsoft.Json;
using PouSmashLibrary.Data.Helpers.Enums;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Helpers.Requests.Payment
{
    public static class PaymentRequestHelper
    {
        public static void PurchasePackApple(string deviceUniqueId, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.CheckUserExist), HTTPMethods.Post, actionToInvoke);
            request.AddField("deviceUniqueId", deviceUniqueId);
            request.SendRequest(GalmeRa.Critical);
        }

        public static void PurchasePackGoogle(string deviceUniqueId, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.CheckUserExist), HTTPMethods.Post, actionToInvoke);
            request.AddField("deviceUniqueId", deviceUniqueId);
            request.SendRequest(GalmeRa.Critical);
        }

        public static IEnumerator PurchasePackUnity(LocalProduct localProduct, Action<bool> actionToInvoke = null)
        {
                // The decimal localizedPrice is narrowed to float and later written with the
                // default ToString(), so its text form follows the current culture.
                var purchasePrice = (float)localProduct.PurchaseProduct.metadata.localizedPrice;
                var form = new WWWForm();
                form.AddField("userId", PouSmash.Instance.UserData.UserId);
                form.AddField("receiptData", localProduct.Receipt);
                form.AddField("productType", localProduct.StoreProduct.productType.ToString());
                form.AddField("paymentAmount", purchasePrice.ToString());
                form.AddField("currencyCode", localProduct.Metadata.isoCurrencyCode);

                UnityWebRequest www = UnityWebRequest.Post(ConnectionController.PurchasePackUnity, form);

                yield return www.SendWebRequest();
                // With no callback, the request is still sent, but its response code is neither
                // logged nor checked.
                if (actionToInvoke != null)
                {
                    UnityEngine.Debug.LogError("Payment Request Response Code: " + www.responseCode);
                    bool success = !www.isNetworkError && www.responseCode == 200;
                    actionToInvoke.Invoke(success);
                }
            
        }

        public static IEnumerator CheckProductsEligibility(List<DTOs.StoreProductDTO> storeProducts, Action<bool, DTOs.OneTimeOnlyProductDTO[]> actionToInvoke = null)
        {
            var eligibleProducts = new List<DTOs.OneTimeOnlyProductDTO>();
            var oneTimeOnlyProductTypes = new List<string>();

            // Only products with oneTimeOnly set are listed. For example, three products with one
            // flagged give a one-entry list, and none flagged gives an empty list that is still
            // sent.
            for (var i = 0; i < storeProducts.Count; i++)
            {
	            if (storeProducts[i].oneTimeOnly)
	            {
                    oneTimeOnlyProductTypes.Add(storeProducts[i].productType.ToString());
                }
            }
            var oneTimeOnlyProductsString = PousmashUtil.CreateJsonStringFromArrayWithBackSlashes(oneTimeOnlyProductTypes);

            var form = new WWWForm();
            form.AddField("userId", PouSmash.Instance.UserData.UserId);
            form.AddField("productList", oneTimeOnlyProductsString);

            UnityWebRequest www = UnityWebRequest.Post(ConnectionController.CheckProductsEligibility, form);

            yield return www.SendWebRequest();

            // Only network errors are tested here, not the status code, so any reply body is
            // parsed. A network error leaves eligibleProducts empty and passes false with an empty
            // array.
            if (!www.isNetworkError)
            {
                var data = www.downloadHandler.text;
                eligibleProducts = JsonConvert.DeserializeObject<List<DTOs.OneTimeOnlyProductDTO>>(data);
            }
            actionToInvoke?.Invoke(!www.isNetworkError, eligibleProducts.ToArray());
        }
    }
}
