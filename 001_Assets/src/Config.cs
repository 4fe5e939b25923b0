/*
 * Holds the game configuration as public fields and turns its arrays into lookup tables and lists
 * for the rest of the program. Each Deserialize method walks one array in order and adds entries
 * with Dictionary.Add. A repeated key therefore throws ArgumentException, and a null array throws
 * NullReferenceException, so the arrays must be filled before these methods are called. Episodes
 * feed three tables: episodes by type, levels from all episodes by level id, and bonus levels by
 * episode id. Some fields carry defaults, including three fixed single-purchase appear places,
 * which apply when nothing overwrites them.
 */
using System;
using System.Collections.Generic;
using PouSmashLibrary.Data.Helpers.Enums;
using Assets.Scripts.DTOs;
using Assets.Scripts.DTOs.ConfigData;
using Assets.Scripts.DTOs.Enemy;
using PouSmashLibrary.Data.Enemy;
using Assets.Scripts.DTOs.ShieldData;
using Assets.Scripts.DTOs.AdData;

// ReSharper disable InconsistentNaming

public class Config
{
    public int rateUsLaterAfterDays;
    public int rateUsAfterSessions;
    public int rateUsAfterWinInARow;
    public int fbLoginChiEnergyReward;
    public int fbLoginMinLoginCount;
    public int fbLoginPostponeDay;
    public int graceChiEnergyReward;
    public int inviteChiEnergyReward;
    public int unlockSurvivalRequiredLevel;
    public int allowNotificationMinLevel;
    public int allowNotificationAfterDays;

    public double watchVideoRewardMultiplier;
    public int watchVideoStoreReward;
    public string openGraphShareRootUrl;
    public string cinematicsRootUrl;
    public bool sendMailStatus;
    public DateTime serverTime;
    public EnemyDTO[] enemies;
    public EpisodeDTO[] episodes;
    public SkillDTO[] skills;
    public SpellDTO[] spells;
    public DailyRewardDTO[] dailyRewards;
    public StoreProductDTO[] storeProducts;
    public HomeBaseDTO homeBase;
    /// <summary>
    /// Defaults to three entries, each pairing a number with a product type.
    /// DeserializeSinglePurchaseAppearPlaceList reads this array.
    /// </summary>
    public SinglePurchaseAppearPlaceDTO[] singlePurchaseAppearPlaces = new[]
    {
        new SinglePurchaseAppearPlaceDTO(17, ProductTypes.WitchBlurin),
        new SinglePurchaseAppearPlaceDTO(45, ProductTypes.WizardGirls),
        new SinglePurchaseAppearPlaceDTO(85, ProductTypes.SummonerAmy)
    };
    public EpisodeShieldsDTO[] episodeShields;
    public int singlePurchaseAppearInLevelStartAmount = 5;
    public int singlePurchaseAppearTotalStartAmount = 20;
    public AdRequirementsDTO adRequirements;
    public PayAndContinueDTO[] payAndContinue;
    public RewardedVideoAmountDTO[] rewardedVideoAmounts;
    public int oldUnlockSurvivalRequiredLevel = 20;

    public Dictionary<EnemyType, Enemy> DeserializeEnemyDict()
    {
        var dict = new Dictionary<EnemyType, Enemy>();
        for (int i = 0; i < enemies.Length; ++i)
        {
            // Casts each enemy's id to EnemyType and wraps the DTO in a new Enemy; two enemies
            // with the same id make Add throw.
            dict.Add((EnemyType)enemies[i].id, new Enemy(enemies[i]));
        }
        return dict;
    }

    public Dictionary<EpisodeTypes, EpisodeDTO> DeserializeEpisodeDict()
    {
        var dict = new Dictionary<EpisodeTypes, EpisodeDTO>();
        for (int i = 0; i < episodes.Length; ++i)
        {
            // episodeId is cast through int before EpisodeTypes, so the key is the numeric value
            // of the episode id.
            dict.Add((EpisodeTypes)(int)episodes[i].episodeId, episodes[i].GetEpisode());
        }
        return dict;
    }

    /// <summary>
    /// Flattens the levels of every episode into one table keyed by level id. Level ids must
    /// therefore be unique across all episodes, not just within one.
    /// </summary>
    public Dictionary<int, LevelDTO> DeserializeLevelDict()
    {
        var dict = new Dictionary<int, LevelDTO>();
        for (int i = 0; i < episodes.Length; ++i)
        {
            var episode = episodes[i];
            for (int j = 0; j < episode.levels.Length; ++j)
            {
                // An episode whose levels array is null throws here.
                dict.Add(episode.levels[j].id, episode.levels[j].GetLevel());
            }
        }
        return dict;
    }

    public Dictionary<int, BonusLevelDTO> DeserializeBonusLevelDict()
    {
        var dict = new Dictionary<int, BonusLevelDTO>();
        for (int i = 0; i < episodes.Length; ++i)
        {
            var episode = episodes[i];
            // Keyed by the integer episode id; each episode must have a non-null bonusLevel or
            // this line throws.
            dict.Add((int)episode.episodeId, episode.bonusLevel.GetBonusLevel());
        }
        return dict;
    }

    public Dictionary<byte, SkillDTO> DeserializeSkillDict()
    {
        var dict = new Dictionary<byte, SkillDTO>();
        for (int i = 0; i < skills.Length; ++i)
        {
            dict.Add(skills[i].skillId, skills[i].GetSkill());
        }
        return dict;
    }

    public Dictionary<byte, SpellDTO> DeserializeSpellDict()
    {
        var spellList = new Dictionary<byte, SpellDTO>();
        for (int i = 0; i < spells.Length; ++i)
        {
            spellList.Add(spells[i].spellId, spells[i].GetSpell());
        }
        return spellList;
    }

    public List<DailyRewardDTO> DeserializeDailyRewardList()
    {
        var list = new List<DailyRewardDTO>();
        for (int i = 0; i < dailyRewards.Length; ++i)
        {
            list.Add(dailyRewards[i].GetDailyReward());
        }
        return list;
    }

    public List<StoreProductDTO> DeserializeStoreProductList()
    {
        var list = new List<StoreProductDTO>();
        for (int i = 0; i < storeProducts.Length; ++i)
        {
            list.Add(storeProducts[i].GetStoreProduct());
        }
        return list;
    }

    public Dictionary<int, EpisodeShieldsDTO> DeserializeEpisodeShieldsDict()
    {
        Dictionary<int, EpisodeShieldsDTO> episodeShi = new Dictionary<int, EpisodeShieldsDTO>();
        for (int i = 0; i < episodeShields.Length; i++)
        {
            // Stores the DTO itself, not the result of a Get method, keyed by its integer
            // episodeId.
            episodeShi.Add(episodeShields[i].episodeId, episodeShields[i]);
        }
        return episodeShi;
    }

    // ReSharper restore InconsistentNaming
    public Dictionary<EpisodeTypes, ContinueCostDTO[]> DeserializePayAndContinueDict()
    {
        var dict = new Dictionary<EpisodeTypes, ContinueCostDTO[]>();
        for (int i = 0; i < payAndContinue.Length; ++i)
        {
            // Maps each episode straight to its costs array, so the table shares that array with
            // the DTO.
            dict.Add(payAndContinue[i].episodeId, payAndContinue[i].costs);
        }
        return dict;
    }

    public Dictionary<EpisodeTypes, int> DeserializeRewardedVideoAmountsDict()
    {
        var dict = new Dictionary<EpisodeTypes, int>();
        for (int i = 0; i < rewardedVideoAmounts.Length; ++i)
        {
            // Holds one amount per episode; a second entry for the same episode throws.
            dict.Add(rewardedVideoAmounts[i].episodeId, rewardedVideoAmounts[i].amount);
        }
        return dict;
    }

    public List<SinglePurchaseAppearPlaceDTO> DeserializeSinglePurchaseAppearPlaceList()
    {
        var list = new List<SinglePurchaseAppearPlaceDTO>();
        // Reads the defaulted array unless the field was replaced, so by default it returns three
        // entries.
        for (int i = 0; i < singlePurchaseAppearPlaces.Length; ++i)
        {
            list.Add(singlePurchaseAppearPlaces[i].GetSinglePurchaseAppearPlaceDto());
        }
        return list;
    }
}
