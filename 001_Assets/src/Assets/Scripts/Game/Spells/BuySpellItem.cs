/*
 * Buys one unit of this item's spell from the server and, on success, copies the returned currency
 * and spell count into local state, charges chi energy and shows a confirmation popup. The
 * callback runs when the HTTP request finishes.
 */
using Assets.Scripts.DTOs.SpellsData;
using Assets.Scripts.Helpers.Requests.Logic;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using BestHTTP;
using I2.Loc;
using LitJson;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Game.Spells
{
	public class BuySpellItem : MonoBehaviour
	{
		public PlayerSpellTypes SpellType;
		public Image SpellIcon;

		public void SendBuySpellRequest()
		{
			LogicRequestHelper.PurchaseSpell(SpellType, 1, OnBuySpellRequestFinished);
		}

		private void OnBuySpellRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
		{
			// A status of zero gets no handling at all, not even a log.
			if (response.StatusCode == 0)
			{
				return;
			}

			if (response.StatusCode == 200)
			{
				JsonReader jsonReader = new JsonReader(response.DataAsText);
				var jobj = JsonMapper.ToObject<SpellPurchaseResponseDTO>(jsonReader);
                
                PouSmash.Instance.UserData.UserCurrency = jobj.userCurrency;
				// The cost is looked up for this item's SpellType at the level the server
				// returned.
				PouSmash.Instance.ChiEnergyController.DecreaseChiEnergy(
					PouSmash.Instance.Spells[SpellType].SpellStats[jobj.userSpell.level].purchaseCost);
				PouSmash.Instance.ChiEnergyController.UpdateChiEnergyText();
				// The spell id is cast through byte to the enum key, and both the panel count and
				// the user data take the server amount.
				PouSmash.Instance.GamePanelView.SpellAmountDict[(PlayerSpellTypes) (byte) jobj.userSpell.spellId] =
					jobj.userSpell.amount;
				PouSmash.Instance.UserData.UserSpells[(PlayerSpellTypes) (byte) jobj.userSpell.spellId].amount =
					jobj.userSpell.amount;
				Nav.Popup.OpenPopup(new ConfirmPopupParams(ScriptLocalization.Common_SpellPurchase_Desc, ScriptLocalization.Common_Close));
			}
			else
			{
				Debug.LogError("OnBuySpellRequestFinished FAILED !!!!!");
			}
		}
	}
}
