/*
 * Spell record shape with one usageAmount, unlike UserSpell's separate total and per-level usage
 * counts.
 */
using System;

namespace Assets.Scripts.DTOs.UserDatas
{
    public class UserSpellDTO
    {
        public UserSpellDTO()
        {

        }

        public int spellId { get; set; }
        public int amount { get; set; }
        public DateTime lastUsedTime { get; set; }
        public byte level { get; set; }
        public int usageAmount { get; set; }
    }
}
