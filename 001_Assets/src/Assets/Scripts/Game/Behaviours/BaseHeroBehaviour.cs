/*
 * Turns a hit on the hero into a static GetDamaged event, so any subscriber receives every damage
 * amount.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Game.Behaviours
{
	public class BaseHeroBehaviour : MonoBehaviour {
		public static event Action<double> GetDamaged;

		public void Hit(double damageAmount) 
		{
			if (GetDamaged != null) GetDamaged(damageAmount);
		}
	}
}
