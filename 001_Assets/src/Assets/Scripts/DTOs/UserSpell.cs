/*
 * Mutable spell record used both as a DTO list item and as a UserData dictionary value, so changes
 * through either reach the same object.
 */
using System;
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.DTOs
{
    public class UserSpell
    {
        public UserSpell()
        {
        }

        public int spellId { get; set; }
        public int amount { get; set; }
        public DateTime lastUsedTime { get; set; }
        public byte level { get; set; }
        public int totalUsageAmount { get; set; }
        public int levelUsageAmount { get; set; }
    }
}
