/*
 * Awake publishes the instance through Intance, and OnEnable subscribes to the game's static
 * events. The handlers either update per-level tallies or add progress to the matching open
 * achievements in the config list held by PouSmash. Event-driven progress goes through
 * SetProgress, which caps at the requirement, never lowers it, and either queues the achievement
 * while _isInLevel or sends it at once. A successful login loads saved progress and rebuilds the
 * achievement screen's items. Level and survival starts reset the tallies that the completion
 * handlers read. A level's queue goes out in one batch when UnlockAchievementsCompletedInLevel is
 * called; a survival run's queue goes out one request per achievement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Achievements.SocialPlatformFactory;
using Assets.Scripts.Common;
using Assets.Scripts.DTOs;
using Assets.Scripts.Game;
using Assets.Scripts.Game.CharacterBehaviours;
using Assets.Scripts.Game.CharacterBehaviours.Obsadex;
using Assets.Scripts.Game.Controllers;
using Assets.Scripts.Game.Skills;
using Assets.Scripts.Game.Spells;
using Assets.Scripts.Game.Views;
using Assets.Scripts.Helpers.Requests.Achievement;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using Assets.Scripts.Views.Popups;
using BestHTTP;
using I2.Loc;
using Newtonsoft.Json;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.Achievements
{
    // Follows the game's events against the config's achievements. StableProgress is what the server holds,
    // CurrentProgress what the player has reached. Progress made in a level is sent when the level's end screens ask
    // for it (UnlockAchievementsCompletedInLevel); progress made elsewhere is sent at once.
    public class AchievementController : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; a later instance's Awake replaces it.
        /// </summary>
        public static AchievementController Intance;

        // By BaseAchievement.AchievementIconIndex
        public List<Sprite> AchievementTypeIcons = new List<Sprite>();

        /// <summary>
        /// Filled by CreateAchievementItems, one view per achievement in Order, and emptied,
        /// destroying the views, on every reload; UpdateAchievementItem looks items up here.
        /// </summary>
        public Dictionary<BaseAchievement, AchievementItemView> AchievementItemsDict = new Dictionary<BaseAchievement, AchievementItemView>();

        /// <summary>
        /// Achievements that gained CurrentProgress while _isInLevel, each listed once. Emptied
        /// when a level's progress is sent, and refilled with the batch if that send fails.
        /// </summary>
        private readonly List<BaseAchievement> _progressedInLevel = new List<BaseAchievement>();
        private PouSocialPlatform _socialPlatform;
        /// <summary>
        /// After a load, the unlocked achievement with the highest Order; afterwards, the latest
        /// one completed by a send.
        /// </summary>
        private BaseAchievement _lastCompletedAchievement;
        /// <summary>
        /// True from a level or survival start until that run's progress is sent; SetProgress uses
        /// it to choose between queuing and sending.
        /// </summary>
        private bool _isInLevel;

        // Level tallies
        private bool _isSpellOrSkillUsedInLevel;
        private bool _isSmashUsedInLevel;
        private bool _isDamagedInLevel;
        /// <summary>
        /// Counts every enemy death not caused by the enemy's own Target hit, civilians included.
        /// Survival and JustSkillSpell checks read it.
        /// </summary>
        private int _killsInLevel;
        /// <summary>
        /// Counts double and triple kills in the current level; Streak combo achievements take this
        /// count as their progress.
        /// </summary>
        private int _combosInLevel;

        // The last hit and its target: an enemy that reaches the base dies by its own Target hit, not killed by the player.
        private StandardEnemyBehaviour _lastHitEnemy;
        private HitTypes _lastHitType;

        private static PouSmash _pouSmash
        {
            get { return PouSmash.Instance; }
        }

        private static List<BaseAchievement> Achievements
        {
            // A fresh empty list when the config has none, so counts read 0 and the loops do
            // nothing.
            get { return _pouSmash.Achievements ?? new List<BaseAchievement>(); }
        }

        public int TotalAchievementCount
        {
            get { return Achievements.Count; }
        }

        public int CompletedAchievementCount
        {
            // Counted against StableProgress, so progress reached in a level but not yet sent does
            // not count.
            get { return Achievements.Count(IsAchievementUnlocked); }
        }

        #region MonoBehaviour

        private void Awake()
        {
            Intance = this;
        }

        private void OnEnable()
        {
            // Each subscription here has a matching removal in OnDisable. FacebookShareStarted is
            // added only after a login, because it lives on SocialController.
            PouSmash.AuthenticationCompleted += PouSmash_AuthenticationCompleted;
            LevelController.LevelStarted += LevelController_LevelStarted;
            LevelController.LevelCompleted += LevelController_LevelCompleted;
            LevelController.SurvivalStarted += LevelController_SurvivalStarted;
            LevelController.SurvivalCompleted += LevelController_SurvivalCompleted;
            BaseEnemyBehaviour.EnemyDeathStarted += BaseEnemyBehaviour_EnemyDeathStarted;
            BaseThrowableBehaviour.ProjectileDestroyed += BaseThrowableBehaviour_ProjectileDestroyed;
            GamePanelView.CreatureKilled += GamePanelView_CreatureKilled;
            BaseHealthController.BaseHealthChanged += BaseHealthController_BaseHealthChanged;
            SmashController.DoubleKill += SmashController_MultiKill;
            SmashController.TripleKill += SmashController_MultiKill;
            ChiEnergyController.ChiEnergyChanged += ChiEnergyController_ChiEnergyChanged;
            SpellItem.SpellIsUsedEvent += SpellItem_SpellIsUsedEvent;
            SkillItem.SkillUsedEvent += SkillItem_SkillUsedEvent;
            ShieldItemView.PurchaseShieldCompleted += ShieldItemView_PurchaseShieldCompleted;
            SpellScreenView.UpgradeSpellCompleted += SpellScreenView_UpgradeSpellCompleted;
            SkillUpgradeItem.SkillUpgradeCompleted += SkillUpgradeItem_SkillUpgradeCompleted;
            AuraUpgradePopupView.AuraUpgraded += AuraUpgradePopupView_AuraUpgraded;
        }

        private void OnDisable()
        {
            PouSmash.AuthenticationCompleted -= PouSmash_AuthenticationCompleted;
            LevelController.LevelStarted -= LevelController_LevelStarted;
            LevelController.LevelCompleted -= LevelController_LevelCompleted;
            LevelController.SurvivalStarted -= LevelController_SurvivalStarted;
            LevelController.SurvivalCompleted -= LevelController_SurvivalCompleted;
            BaseEnemyBehaviour.EnemyDeathStarted -= BaseEnemyBehaviour_EnemyDeathStarted;
            BaseThrowableBehaviour.ProjectileDestroyed -= BaseThrowableBehaviour_ProjectileDestroyed;
            GamePanelView.CreatureKilled -= GamePanelView_CreatureKilled;
            BaseHealthController.BaseHealthChanged -= BaseHealthController_BaseHealthChanged;
            SmashController.DoubleKill -= SmashController_MultiKill;
            SmashController.TripleKill -= SmashController_MultiKill;
            ChiEnergyController.ChiEnergyChanged -= ChiEnergyController_ChiEnergyChanged;
            SpellItem.SpellIsUsedEvent -= SpellItem_SpellIsUsedEvent;
            SkillItem.SkillUsedEvent -= SkillItem_SkillUsedEvent;
            ShieldItemView.PurchaseShieldCompleted -= ShieldItemView_PurchaseShieldCompleted;
            SpellScreenView.UpgradeSpellCompleted -= SpellScreenView_UpgradeSpellCompleted;
            SkillUpgradeItem.SkillUpgradeCompleted -= SkillUpgradeItem_SkillUpgradeCompleted;
            AuraUpgradePopupView.AuraUpgraded -= AuraUpgradePopupView_AuraUpgraded;

            // Removed only when a SocialController exists; removing a handler that was never added
            // does nothing in C#.
            if (SocialController != null)
                SocialController.FacebookShareStarted -= SocialController_FacebookShareStarted;
        }

        #endregion

        #region Names and icons

        // The config's name and description are localization terms; a term missing from the terms file reads as itself.
        public static string GetLocalizedAchievementName(BaseAchievement achievement)
        {
            return LocalizationManager.GetTranslation(achievement.AchievementName);
        }

        public static string GetLocalizedAchievementDesc(BaseAchievement achievement)
        {
            return LocalizationManager.GetTranslation(achievement.AchievementDesc);
        }

        public Sprite GetAchivementTypeIcon(BaseAchievement achievement)
        {
            int index = achievement.AchievementIconIndex;
            // An index outside the list yields null rather than throwing.
            return index >= 0 && index < AchievementTypeIcons.Count ? AchievementTypeIcons[index] : null;
        }

        public Sprite GetChakraTypeIcon(EpisodeTypes episodeType)
        {
            return _pouSmash.GeneralSpriteHandler.GetChakraIconWithId(episodeType);
        }

        #endregion

        #region State

        public bool IsAchievementUnlocked(BaseAchievement achievement)
        {
            // Judged on StableProgress alone, so an achievement completed during a level stays
            // locked here until its progress is applied at the level's end.
            return achievement.StableProgress >= achievement.GetRequiredProgressValue();
        }

        public BaseAchievement GetLastCompletedAchievement()
        {
            return _lastCompletedAchievement;
        }

        public bool IsAchievementsCompletedInLevel()
        {
            // True when an achievement progressed in this level passes
            // BaseAchievement.IsUnlocked() while its StableProgress is still below the
            // requirement.
            return _progressedInLevel.Any(IsCompletedNotUnlocked);
        }

        public bool IsAchievementsProgressedInLevel()
        {
            return _progressedInLevel.Count > 0;
        }

        private bool IsCompletedNotUnlocked(BaseAchievement achievement)
        {
            return achievement.IsUnlocked() && !IsAchievementUnlocked(achievement);
        }

        // The user's saved progress; the achievement items of the achievement screen are made for it.
        private void LoadAchievements()
        {
            // Achievements missing from the saved dictionary start at 0. Both values start equal,
            // so nothing is pending after a load.
            var savedProgress = _pouSmash.UserData.UserProgress.AchievementsProgress;
            foreach (BaseAchievement achievement in Achievements)
            {
                achievement.StableProgress = savedProgress.ContainsKey(achievement.AchievementId)
                    ? savedProgress[achievement.AchievementId].AchievementProgress
                    : 0;
                achievement.CurrentProgress = achievement.StableProgress;
            }

            // A reload drops any in-level progress that was not yet sent.
            _progressedInLevel.Clear();
            // Null when nothing is unlocked.
            _lastCompletedAchievement = Achievements.Where(IsAchievementUnlocked).OrderBy(a => a.Order).LastOrDefault();

            CreateAchievementItems();
        }

        private void CreateAchievementItems()
        {
            // Views from an earlier load are destroyed first so a second login does not duplicate
            // items. Null entries are views Unity has already destroyed.
            foreach (var item in AchievementItemsDict.Values)
            {
                if (item != null)
                    Destroy(item.gameObject);
            }
            AchievementItemsDict.Clear();

            // With no achievement screen registered, no items are made, and UpdateAchievementItem
            // then has nothing to refresh.
            if (Nav.Popup == null || !Nav.Popup.Definitions.ContainsKey(ContentType.AchievementScreen))
                return;

            var achievementScreen = Nav.Popup.Definitions[ContentType.AchievementScreen].GetComponent<AchievementScreenView>();
            foreach (BaseAchievement achievement in Achievements.OrderBy(a => a.Order))
                AchievementItemsDict[achievement] = achievementScreen.CreateAchievementItem(achievement);
        }

        private void UpdateAchievementItem(BaseAchievement achievement)
        {
            AchievementItemView item;
            // Achievements with no item, or whose view was destroyed, are skipped.
            if (AchievementItemsDict.TryGetValue(achievement, out item) && item != null)
                item.UpdateAchievementValues();
        }

        // Forgets the progress of this account (the player is switching accounts); the next login loads the other one's.
        public void ResetAchievements()
        {
            foreach (BaseAchievement achievement in Achievements)
            {
                achievement.StableProgress = 0;
                achievement.CurrentProgress = 0;
                UpdateAchievementItem(achievement);
            }

            _progressedInLevel.Clear();
            _lastCompletedAchievement = null;
            // Also leaves level mode, so progress made after the reset is sent at once instead of
            // queued.
            _isInLevel = false;
        }

        #endregion

        #region Progress

        // Achievements still open whose required achievement (if any) is unlocked
        private IEnumerable<T> Open<T>() where T : BaseAchievement
        {
            // The prerequisite is judged by IsAchievementUnlocked, which reads StableProgress.
            // During a level, an achievement whose prerequisite was completed in that same level
            // is therefore not open yet. A RequiredAchievementId that matches no achievement keeps
            // it closed for good.
            return Achievements.OfType<T>().Where(a => !a.IsUnlocked() &&
                (string.IsNullOrEmpty(a.RequiredAchievementId) ||
                 Achievements.Any(r => r.AchievementId == a.RequiredAchievementId && IsAchievementUnlocked(r))));
        }

        private void AddProgress(BaseAchievement achievement, int amount)
        {
            // Adds on top of CurrentProgress, including progress not yet sent; for example,
            // current 3 plus 1 asks for 4.
            SetProgress(achievement, achievement.CurrentProgress + amount);
        }

        private void SetProgress(BaseAchievement achievement, int progress)
        {
            // Capped at the requirement and never lowered. With required 10 and current 8, a
            // request of 12 stores 10, and a later request of 5 is ignored. Repeated events on a
            // finished achievement are no-ops.
            progress = Mathf.Min(progress, achievement.GetRequiredProgressValue());
            if (progress <= achievement.CurrentProgress)
                return;

            achievement.CurrentProgress = progress;

            if (_isInLevel)
            {
                // Listed once however often it moves in the level; its latest CurrentProgress is
                // what gets sent.
                if (!_progressedInLevel.Contains(achievement))
                    _progressedInLevel.Add(achievement);
            }
            else
            {
                SendProgress(achievement);
            }
        }

        // Outside a level: the progress is saved at once, and a completed achievement is claimed and announced.
        private void SendProgress(BaseAchievement achievement)
        {
            // Captured before the request, so the callback works with the value actually sent even
            // if CurrentProgress moves while it is in flight.
            int progress = achievement.CurrentProgress;
            AchievementRequestHelper.SetAchievementProgress(achievement.AchievementId, progress, (request, response) =>
            {
                // A failed request, or a reply whose value StableProgress already reaches, changes
                // nothing.
                if (response == null || response.StatusCode != 200 || achievement.StableProgress >= progress)
                    return;

                // Worked out before StableProgress is raised, since afterwards
                // IsAchievementUnlocked would already be true. For example, required 5, stable 4
                // and sent 5 gives completed.
                bool isCompleted = progress >= achievement.GetRequiredProgressValue() && !IsAchievementUnlocked(achievement);
                // Called before StableProgress moves, because ReportToPlatform reports the gain
                // over the old stable value.
                ReportToPlatform(achievement, progress);
                achievement.StableProgress = progress;
                UpdateAchievementItem(achievement);

                if (!isCompleted)
                    return;

                _lastCompletedAchievement = achievement;
                // The reward is claimed in a separate request; when it succeeds, only a ChiEnergy
                // reward is credited locally.
                AchievementRequestHelper.ClaimAchievementReward(achievement.AchievementId, OnClaimAchievementRewardFinished(achievement));
                if (Nav.Notice != null)
                    Nav.Notice.OpenNotice(new AchievementNoticeParams(achievement));
            });
        }

        private OnRequestFinishedDelegate OnClaimAchievementRewardFinished(BaseAchievement achievement)
        {
            return (request, response) =>
            {
                if (response != null && response.StatusCode == 200 && achievement.Reward.RewardType == RewardTypes.ChiEnergy)
                    _pouSmash.ChiEnergyController.IncreaseChiEnergyLocaly(achievement.Reward.Amount, true);
            };
        }

        private void ReportToPlatform(BaseAchievement achievement, int progress)
        {
            if (_socialPlatform == null)
                return;

            // A complete achievement is unlocked on the platform. Otherwise only the gain since
            // the stable value is sent; for example, stable 3 and progress 7 sends 4.
            if (progress >= achievement.GetRequiredProgressValue())
                _socialPlatform.Unlock(achievement);
            else
                _socialPlatform.SetProgress(achievement, progress - achievement.StableProgress);
        }

        // Sends what the level progressed (the server pays the rewards of the completed ones), reports it to the
        // platform and, unless silent, shows each completed achievement before going on.
        public void UnlockAchievementsCompletedInLevel(bool isSilent, Action onCompleted)
        {
            // The queue is copied and emptied, and level mode ends, before anything else. Progress
            // made while requests or popups are pending is then sent at once.
            var progressed = _progressedInLevel.ToList();
            // Worked out before StableProgress is raised below, after which IsCompletedNotUnlocked
            // would be false for all of them.
            var completed = progressed.Where(IsCompletedNotUnlocked).ToList();
            _progressedInLevel.Clear();
            _isInLevel = false;

            if (progressed.Count > 0)
            {
                // The batch is a JSON array with one object per progressed achievement, holding
                // achievementId and achievementProgress.
                string achievementList = JsonConvert.SerializeObject(progressed.Select(a => new
                {
                    achievementId = a.AchievementId,
                    achievementProgress = a.CurrentProgress
                }));

                // Runs as a coroutine on this component; its reply arrives only after the local
                // updates below have been applied.
                StartCoroutine(AchievementRequestHelper.SetMultipleAchievementsProgress(achievementList, (isSuccessful, earnedChiEnergy) =>
                {
                    if (isSuccessful && earnedChiEnergy > 0)
                        _pouSmash.ChiEnergyController.IncreaseChiEnergyLocaly(earnedChiEnergy, true);
                    else if (!isSuccessful) // what the server did not keep goes again with the next level's progress
                        _progressedInLevel.AddRange(progressed.Except(_progressedInLevel).ToList());
                }));
            }

            foreach (BaseAchievement achievement in progressed)
            {
                ReportToPlatform(achievement, achievement.CurrentProgress);
                // Raised here, before the batch reply, so the screen and the unlock checks show
                // the new values at once.
                achievement.StableProgress = achievement.CurrentProgress;
                UpdateAchievementItem(achievement);
            }

            if (completed.Count > 0)
                _lastCompletedAchievement = completed.Last();

            if (isSilent)
            {
                if (onCompleted != null)
                    onCompleted();
                return;
            }

            // Each popup's close callback opens the next, and onCompleted runs after the last one;
            // with nothing completed, it runs at once.
            ShowAchievementPopups(completed, 0, onCompleted);
        }

        private void ShowAchievementPopups(List<BaseAchievement> achievements, int index, Action onCompleted)
        {
            // Ends the chain, which also covers an empty list.
            if (index >= achievements.Count)
            {
                if (onCompleted != null)
                    onCompleted();
                return;
            }

            Nav.Popup.OpenPopup(new AchievementPopupParams(achievements[index],
                () => ShowAchievementPopups(achievements, index + 1, onCompleted)));
        }

        #endregion

        #region Event handlers

        private SocialController SocialController
        {
            // Returns null when no PouSmash instance exists.
            get { return _pouSmash != null ? _pouSmash.SocialController : null; }
        }

        private void PouSmash_AuthenticationCompleted(bool isSuccessful, string userId)
        {
            if (!isSuccessful)
                return;

            // The platform is created and initialized on the first successful login and kept for
            // later ones.
            if (_socialPlatform == null)
            {
                _socialPlatform = PouSocialPlatformFactory.Create();
                _socialPlatform.InitializePlatform();
            }

            // Removing before adding keeps exactly one subscription however many times the player
            // logs in.
            SocialController.FacebookShareStarted -= SocialController_FacebookShareStarted;
            SocialController.FacebookShareStarted += SocialController_FacebookShareStarted;

            // Each successful login reloads the progress of that user.
            LoadAchievements();
        }

        private void StartLevelTallies()
        {
            // Puts SetProgress into queue mode and zeroes every per-level tally; levels and
            // survival runs share this start.
            _isInLevel = true;
            _isSpellOrSkillUsedInLevel = false;
            _isSmashUsedInLevel = false;
            _isDamagedInLevel = false;
            _killsInLevel = 0;
            _combosInLevel = 0;
        }

        private void LevelController_LevelStarted(EpisodeTypes episodeType, int levelId)
        {
            StartLevelTallies();
        }

        private void LevelController_SurvivalStarted(EpisodeTypes episodeType)
        {
            StartLevelTallies();
        }

        private void LevelController_LevelCompleted(LevelResults levelResult, EpisodeTypes episodeType, int levelId, int starCount,
            int earnedReward, int remainingHealth, float duration, bool isCivilianSmashed)
        {
            bool isSucceeded = levelResult == LevelResults.Succeeded;

            // A condition is skipped when the achievement does not ask for it. LevelId 0 matches
            // any level, and Streak needs no deaths in the same level. NoDamage needs an undamaged
            // base, NoSkillSpell needs no spell or skill, and JustSkillSpell needs at least one
            // kill with no smash.
            foreach (ProgressAchievement achievement in Open<ProgressAchievement>().ToList())
            {
                if (achievement.LevelResult == levelResult &&
                    (achievement.LevelId == 0 || achievement.LevelId == levelId) &&
                    (achievement.LevelResultSubType != LevelResultSubTypes.Streak || _pouSmash.LevelController.DeadCountInSameLevel == 0) &&
                    (achievement.LevelSuccessSubType != LevelSuccessSubTypes.NoDamage || !_isDamagedInLevel) &&
                    (achievement.LevelFinishType != LevelFinishTypes.NoSkillSpell || !_isSpellOrSkillUsedInLevel) &&
                    (achievement.LevelFinishType != LevelFinishTypes.JustSkillSpell || (!_isSmashUsedInLevel && _killsInLevel > 0)))
                    SetProgress(achievement, 1);
            }

            if (isSucceeded)
                _pouSmash.UserData.UserProgress.SetCompletedLevelsInRow((byte)levelId);
            else
                _pouSmash.UserData.UserProgress.ResetCompletedLevelsInRow();

            // A null list counts as 0. Because SetProgress never lowers progress, a broken run
            // only stops further gains.
            var levelsInRow = _pouSmash.UserData.UserProgress.GetCompletedLevelsInRow();
            foreach (ConsecutiveAchievement achievement in Open<ConsecutiveAchievement>().Where(a => a.ConsecutiveType == ConsecutiveTypes.LevelInRow).ToList())
                SetProgress(achievement, levelsInRow == null ? 0 : levelsInRow.Count);

            // Winning an episode's last level opens the next episode
            if (isSucceeded)
            {
                // Integer division: levelId 39 gives 1, 40 gives 2 and 80 gives 3. Each open
                // UnlockAchievement whose EpisodeType value is at most that gets its full Amount.
                int openedEpisode = levelId / 40 + 1;
                foreach (UnlockAchievement achievement in Open<UnlockAchievement>().Where(a => (int)a.EpisodeType <= openedEpisode).ToList())
                    SetProgress(achievement, achievement.Amount);
            }
        }

        private void LevelController_SurvivalCompleted(EpisodeTypes episodeType, int reward, float duration, int waveNo)
        {
            foreach (SurvivalAchievement achievement in Open<SurvivalAchievement>().ToList())
            {
                // All three thresholds must be met in the same run. Kills are the level tally,
                // which leaves out enemies that died by their own Target hit.
                if (waveNo >= achievement.WaveNumber && duration >= achievement.SurvivalTime && _killsInLevel >= achievement.KillAmount)
                    SetProgress(achievement, 1);
            }

            // A survival run has no end screen of its own asking for its achievements: they are shown as notices.
            _isInLevel = false;
            // Level mode ends before sending, so later progress is sent at once. Each queued
            // achievement goes in its own request, and completions bring up notices through
            // SendProgress.
            foreach (BaseAchievement achievement in _progressedInLevel.ToList())
                SendProgress(achievement);
            _progressedInLevel.Clear();
        }

        private void BaseEnemyBehaviour_EnemyDeathStarted(StandardEnemyBehaviour enemy)
        {
            // Only the latest hit is remembered, so this matches only when no other creature was
            // hit between that enemy's Target hit and its death.
            if (enemy == _lastHitEnemy && _lastHitType == HitTypes.Target)
                return;

            // Counted before the civilian test, so civilian deaths also raise the level's kill
            // count.
            _killsInLevel++;

            if (enemy.IsActuallyFriend)
            {
                foreach (CivilianKillAchievement achievement in Open<CivilianKillAchievement>().ToList())
                    AddProgress(achievement, 1);
                return;
            }

            // Enemy-kill achievements count only enemies of their exact EnemyType.
            foreach (EnemyKillAchievement achievement in Open<EnemyKillAchievement>().Where(a => a.EnemyType == enemy.EnemyType).ToList())
                AddProgress(achievement, 1);
        }

        private void BaseThrowableBehaviour_ProjectileDestroyed(BaseThrowableBehaviour throwable)
        {
            // Only a missile that the player's spells and skills destroyed: not one that reached the base or the shield.
            if (throwable.StandardThrowerBehaviour == null || throwable.DestroyedHitType == HitTypes.PlayerBaseHit ||
                throwable.DestroyedHitType == HitTypes.AuraHit || throwable.DestroyedHitType == HitTypes.NormalHit)
                return;

            // Throwers of type ThrowerArrowObsadexEnemyBehaviour, or a subclass of it, count as
            // Arrow; every other thrower counts as Stone.
            EnemyWeaponTypes weaponType = throwable.StandardThrowerBehaviour is ThrowerArrowObsadexEnemyBehaviour
                ? EnemyWeaponTypes.Arrow
                : EnemyWeaponTypes.Stone;

            // EnemyWeaponTypes.All accepts both kinds.
            foreach (WeaponKillAchievement achievement in Open<WeaponKillAchievement>()
                         .Where(a => a.EnemyWeaponType == EnemyWeaponTypes.All || a.EnemyWeaponType == weaponType).ToList())
                AddProgress(achievement, 1);
        }

        private void GamePanelView_CreatureKilled(StandardEnemyBehaviour enemy, HitTypes hitType)
        {
            // Kept for the next EnemyDeathStarted check; a new hit overwrites it.
            _lastHitEnemy = enemy;
            _lastHitType = hitType;

            // Any Smash hit marks the level as using smash, which rules out JustSkillSpell
            // achievements.
            if (hitType == HitTypes.Smash)
                _isSmashUsedInLevel = true;
        }

        private void BaseHealthController_BaseHealthChanged(double currentHealth, int maxHealth)
        {
            // Any reading below the maximum marks the level as damaged; healing back to full does
            // not clear the flag.
            if (currentHealth < maxHealth)
                _isDamagedInLevel = true;
        }

        private void SmashController_MultiKill(List<int> killedEnemyTypes)
        {
            // Double and triple kills count alike, as one combo each.
            _combosInLevel++;

            foreach (ConsecutiveAchievement achievement in Open<ConsecutiveAchievement>().Where(a => a.ConsecutiveType == ConsecutiveTypes.Combo).ToList())
            {
                // Streak achievements take the level's combo count, so their progress is the best
                // single level. The others add one per combo across levels.
                if (achievement.ComboSubType == ComboSubTypes.Streak)
                    SetProgress(achievement, _combosInLevel);
                else
                    AddProgress(achievement, 1);
            }
        }

        private void ChiEnergyController_ChiEnergyChanged(ChiFlowTypes chiFlowType, int changeAmount, int lastChiAmount)
        {
            // Increases are ignored; any other flow adds changeAmount to each open chi-energy
            // spend achievement.
            if (chiFlowType == ChiFlowTypes.Increase)
                return;

            SpendResource(ResourceTypes.ChiEnergy, a => true, changeAmount);
        }

        private void SpellItem_SpellIsUsedEvent(bool isSuccessful, PlayerSpellTypes spellType, int spellLevel, int levelId)
        {
            if (!isSuccessful)
                return;

            _isSpellOrSkillUsedInLevel = true;
            // An achievement with SpellType None accepts any spell.
            SpendResource(ResourceTypes.Spell, a => a.SpellType == PlayerSpellTypes.None || a.SpellType == spellType, 1);
        }

        private void SkillItem_SkillUsedEvent(bool isSuccessful, PlayerSkillTypes skillType, int skillLevel, int levelId)
        {
            if (!isSuccessful)
                return;

            _isSpellOrSkillUsedInLevel = true;
            SpendResource(ResourceTypes.Skill, a => a.SkillType == PlayerSkillTypes.None || a.SkillType == skillType, 1);
        }

        private void ShieldItemView_PurchaseShieldCompleted(bool isSuccessful, int episodeId)
        {
            if (isSuccessful)
                SpendResource(ResourceTypes.Shield, a => true, 1);
        }

        private void SpendResource(ResourceTypes resourceType, Func<SpendResourceAchievement, bool> matches, int amount)
        {
            // The resource type must match and the caller's predicate must accept the achievement.
            foreach (SpendResourceAchievement achievement in Open<SpendResourceAchievement>()
                         .Where(a => a.ResourceType == resourceType && matches(a)).ToList())
                AddProgress(achievement, amount);
        }

        private void SpellScreenView_UpgradeSpellCompleted(bool isSuccessful, PlayerSpellTypes spellType, int upgradeLevel)
        {
            // The level passed on is the one stored in user data, not the event's upgradeLevel.
            if (isSuccessful && _pouSmash.UserData.UserSpells.ContainsKey(spellType))
                Upgraded(UpgradeObjectTypes.Spell, a => a.SpellType == PlayerSpellTypes.None || a.SpellType == spellType,
                    _pouSmash.UserData.UserSpells[spellType].level);
        }

        private void SkillUpgradeItem_SkillUpgradeCompleted(bool isSuccessful, PlayerSkillTypes skillType, int upgradeLevel)
        {
            if (isSuccessful && _pouSmash.UserData.UserSkills.ContainsKey(skillType))
                Upgraded(UpgradeObjectTypes.Skill, a => a.SkillType == PlayerSkillTypes.None || a.SkillType == skillType,
                    _pouSmash.UserData.UserSkills[skillType].level);
        }

        private void AuraUpgradePopupView_AuraUpgraded(int auraLevel)
        {
            // Aura has no sub-type, so every open aura upgrade achievement takes the new level.
            Upgraded(UpgradeObjectTypes.Aura, a => true, auraLevel);
        }

        // An upgrade achievement's progress is the level reached
        private void Upgraded(UpgradeObjectTypes upgradeObjectType, Func<UpgradeAchievement, bool> matches, int level)
        {
            foreach (UpgradeAchievement achievement in Open<UpgradeAchievement>()
                         .Where(a => a.UpgradeObjectType == upgradeObjectType && matches(a)).ToList())
                SetProgress(achievement, level);
        }

        private void SocialController_FacebookShareStarted(bool isSuccessful, FacebookShareTypes facebookShareType)
        {
            if (!isSuccessful)
                return;

            // Only Facebook social achievements advance, by one per successful share start.
            foreach (SocialAchievement achievement in Open<SocialAchievement>().Where(a => a.SocialPlatformType == SocialPlatformTypes.Facebook).ToList())
                AddProgress(achievement, 1);
        }

        #endregion
    }
}
