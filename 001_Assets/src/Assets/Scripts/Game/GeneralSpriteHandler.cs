/*
 * Looks up sprites for the HUD and gameplay. Each getter builds a name string from an enum value,
 * and sometimes a level or id, then searches the matching inspector-assigned list for a sprite
 * with exactly that name. Enemy sprites come instead from a serializable dictionary keyed by enemy
 * type. Most lookups return null when no sprite matches, while a few fall back to the first sprite
 * of a list or to a fixed sprite. Spell getters read the user's stored level from
 * PouSmash.Instance.UserData when they are given level 0.
 */
using System;
using System.Collections.Generic;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.Game
{
    /// <summary>
    /// A concrete subclass of the generic SerializableDictionary, marked Serializable, so the
    /// enemy-type-to-sprite map can be stored as a field of GeneralSpriteHandler.
    /// </summary>
    [Serializable]
    public class EnemySpriteDictionary : SerializableDictionary<EnemyType, Sprite> { }

    public class GeneralSpriteHandler : MonoBehaviour
    {
        /// <summary>
        /// Sprites are matched by asset name, so the names in these lists must equal the strings
        /// the getters build. Order matters only where index 0 is used as a fallback, in
        /// SpellIconsList and CharacterIconsList.
        /// </summary>
        public List<Sprite> SpellIconsList;
        public List<Sprite> SkillIconsList;
        public List<Sprite> SkillCoolDownIconsList;
        public List<Sprite> SkillImagesList;
        public List<Sprite> DisabledSkillIconsList;
        public List<Sprite> ChakraIconList;
        public List<Sprite> CharacterIconsList;
        public List<Sprite> ShieldIconsList;
        public List<Sprite> ShieldImagesList;
        public List<Sprite> AuraIconList;
        public List<Sprite> BlackAndWhiteIconsList;
        public EnemySpriteDictionary EnemySpriteDict;
        public Color NormalColor;
        public Color DisabledColor;

        /// <summary>
        /// A spell the user does not own always gets the level-1 bomb icon. A spellLevel of 0 means
        /// the stored level is used, and the enum member name is concatenated, so stored level 3
        /// searches for "&lt;name&gt;_SpellIcon_Level_3". Returns null if nothing matches.
        /// </summary>
        public Sprite GetSpellIconWithId(PlayerSpellTypes spellType, int spellLevel = 0)
        {
            if (!PouSmash.Instance.UserData.UserSpells.ContainsKey(spellType))
                return
                    SpellIconsList.Find(s => s.name == "Bomb_SpellIcon_Level_1");

            if (spellLevel == 0)
                spellLevel = PouSmash.Instance.UserData.UserSpells[spellType].level;

            var spellIcon =
                SpellIconsList.Find(s => s.name == spellType + "_SpellIcon_Level_" + spellLevel);

            return spellIcon;
        }

        /// <summary>
        /// There is no ownership check here before UserSpells is indexed. Black-and-white requests
        /// search BlackAndWhiteIconsList for "&lt;name&gt;_SpellIcon_Level_&lt;n&gt;_BW". Otherwise
        /// SpellIconsList is searched for "&lt;name&gt;_Level&lt;n&gt;".
        /// </summary>
        public Sprite GetSpellIconWithSpriteName(PlayerSpellTypes spellType, int spellLevel = 0,
            bool isBlackAndWhiteTexture = false)
        {
            if (spellLevel == 0)
                spellLevel = PouSmash.Instance.UserData.UserSpells[spellType].level;

            var spellImage =
                isBlackAndWhiteTexture
                    ? BlackAndWhiteIconsList.Find(s => s.name == spellType + "_SpellIcon_Level_" + spellLevel + "_BW")
                    : SpellIconsList.Find(s => s.name == spellType + "_Level" + spellLevel);

            // Unity's object-to-bool conversion is false for a null sprite. In that case the first
            // spell icon is returned, so SpellIconsList must not be empty.
            if (!spellImage)
            {
                spellImage = SpellIconsList[0];
            }

            return spellImage;
        }

        // UI
        public Sprite GetSkillIconWithId(PlayerSkillTypes skillType)
        {
            return SkillIconsList.Find(s => s.name == skillType + "_SkillIcon");
        }

        public Sprite GetSkillCoolDownIconWithId(PlayerSkillTypes skillType, int skillLevel)
        {
            return SkillCoolDownIconsList.Find(s => s.name == skillType + "_CoolDown_Level" + skillLevel);
        }

        public Sprite GetSkillImageWithId(PlayerSkillTypes skillType)
        {
            // Matches on the integer value of the skill type rather than its name, e.g. value 2
            // searches for "Chakra2_Skill".
            return SkillImagesList.Find(s => s.name == "Chakra" + (int)skillType + "_Skill");
        }

        public Sprite GetSkillInfoImageWithId(PlayerSkillTypes skillType)
        {
            Sprite tmpSprite = null;

            // Only these three skill types have info images, and every other type returns null.
            switch (skillType)
            {
                case PlayerSkillTypes.sandEarth:
                    tmpSprite = SkillImagesList.Find(s => s.name == "terra_Info");
                    break;
                case PlayerSkillTypes.mangekyou:
                    tmpSprite = SkillImagesList.Find(s => s.name == "greenSmoke_Info");
                    break;
                case PlayerSkillTypes.inu:
                    tmpSprite = SkillImagesList.Find(s => s.name == "Animal_Info");
                    break;
            }

            return tmpSprite;
        }

        public Sprite GetDisabledSkillIconnWithId(PlayerSkillTypes skillType)
        {
            return DisabledSkillIconsList.Find(s => s.name == skillType + "-disable");
        }

        public Sprite GetChakraIconWithId(EpisodeTypes episodeType)
        {
            // Uses the episode's integer value, e.g. value 3 searches for "chakra-3".
            return ChakraIconList.Find(s => s.name == "chakra-" + (int)episodeType);
        }

        //Character
        public Sprite GetCharacterWithSpriteName(string spriteName)
        {
            // Falls back to the first character icon when the name is absent, so
            // CharacterIconsList must not be empty. A hit searches the list twice.
            return CharacterIconsList.Find(s => s.name == spriteName) == null
                ? CharacterIconsList[0]
                : CharacterIconsList.Find(s => s.name == spriteName);
        }

        public Sprite GetCharacterWithType(EnemyType enemyType)
        {
            // A missing enemy type is logged as an error and returns null, so callers must handle
            // a null sprite.
            if (!EnemySpriteDict.ContainsKey(enemyType))
            {
                Debug.LogError(enemyType.ToString());
                return null;
            }

            var enemySprite = EnemySpriteDict[enemyType];
            return enemySprite;
        }

        //Shield
        public Sprite GetShieldIconWithId(EpisodeTypes episodeType, int shieldId)
        {
            // The episode's enum member name is used here, e.g. "<episode>-Shield-2" for shieldId
            // 2.
            return ShieldIconsList.Find(s => s.name == episodeType + "-Shield-" + shieldId);
        }

        public Sprite GetChakraImageWithId(EpisodeTypes episodeType, int shieldId)
        {
            // Searches the gameplay shield images, not the chakra list, using
            // "<episode>-Gameplay-Shield-<id>".
            return ShieldImagesList.Find(s => s.name == episodeType + "-Gameplay-Shield-" + shieldId);
        }

        //Aura
        public Sprite GetAuraIconWithLevel(int auraLevel)
        {
            return AuraIconList.Find(s => s.name == $"Aura_Level_{auraLevel}");
        }
    }
}
