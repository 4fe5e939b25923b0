/*
 * Binds one on-screen skill button to the player skill that matches the current episode and runs
 * its cooldown display. On enable it subscribes to level-end events. One fixed update later it
 * adds or reuses the episode's skill component, points the button at that component's UseSkill and
 * subscribes to SkillItem.SkillUsedEvent. A used event for the same skill starts a coroutine that
 * drains CoolDownImage from full to empty over the skill's cooldown while the button is disabled.
 * Level completion, survival completion and disabling remove those subscriptions and button
 * listeners, so the slot does nothing until it is enabled again.
 */
using Assets.Scripts.Game.Spells;
using Assets.Scripts.Game.Controllers;
using Assets.Scripts.DTOs.UserDatas;
using PouSmashLibrary.Data.Helpers.Enums;
using System.Collections;
using UnityEngine.UI;
using UnityEngine;
using SRF;
using Assets.Plugins.Raldadex;
using PouSmashLibrary.Data;

namespace Assets.Scripts.Game.Skills
{
    public class SkillSlot : MonoBehaviour
    {
        /// <summary>
        /// Overwritten in SetBaseSkillSlotFeatures. It is the key for icon, stats and user-level
        /// lookups, and it is compared with the type carried by each used event.
        /// </summary>
        public PlayerSkillTypes SkillType;
        public Button ButtonObject;
        public Image SkillIcon;
        public Image DisabledSkillIcon;
        public Image CoolDownImage;
        /// <summary>
        /// Read only in SkillUsedEvent; while false, a matching used event resets the fill but
        /// starts no cooldown and leaves the button enabled.
        /// </summary>
        public bool IsCoolDownActive;

        /// <summary>
        /// Handle of the running cooldown, or null when none runs. Every path that stops the
        /// cooldown also nulls it, so SkillUsedEvent can tell whether one must be stopped first.
        /// </summary>
        private Coroutine _skillSlotCoolDownCoroutine;
        private int _skillCoolDownAmount;
        private PouSmash _pouSmash => PouSmash.Instance;
        private TerraStrike terraStrike;
        private Stampede stampede;
        GreenDeath greenDeath;
        /// <summary>
        /// The level-end handlers are subscribed before setup so that any level ending after enable
        /// tears the slot down. The whole setup is redone on every enable.
        /// </summary>
        private void OnEnable()
        {
            LevelController.LevelCompleted += LevelCompleted;
            LevelController.SurvivalCompleted += LevelController_SurvivalCompleted;
            SetBaseSkillSlotFeatures();
        }

        /// <summary>
        /// The arguments are ignored; this is the same teardown as LevelCompleted.
        /// </summary>
        void LevelController_SurvivalCompleted(EpisodeTypes arg1, int arg2, float arg3, int waveNo)
        {
            // Stopping mid-cooldown leaves the button component disabled, because only the end of
            // the coroutine re-enables it.
            if (_skillSlotCoolDownCoroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(_skillSlotCoolDownCoroutine);
                _skillSlotCoolDownCoroutine = null;
            }
            CoolDownImage.fillAmount = 1;
            // With the used-event handler and all click listeners gone, the button does nothing
            // until OnEnable runs setup again.
            SkillItem.SkillUsedEvent -= SkillUsedEvent;
            ButtonObject.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// Same teardown as the survival handler; none of the level results are used.
        /// </summary>
        void LevelCompleted(LevelResults levelResult, EpisodeTypes episodeType, int levelId, int starCount, int earnedReward, int remainingHealth, float duration, bool isCivilianSmashed)
        {
            if (_skillSlotCoolDownCoroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(_skillSlotCoolDownCoroutine);
                _skillSlotCoolDownCoroutine = null;
            }
            CoolDownImage.fillAmount = 1;
            SkillItem.SkillUsedEvent -= SkillUsedEvent;
            ButtonObject.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// Undoes what OnEnable added. RemoveAllListeners clears every runtime click listener,
        /// including any not added by this class.
        /// </summary>
        void OnDisable()
        {
            LevelController.LevelCompleted -= LevelCompleted;
            LevelController.SurvivalCompleted -= LevelController_SurvivalCompleted;
            SkillItem.SkillUsedEvent -= SkillUsedEvent;
            ButtonObject.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// Chooses the skill for the current episode and wires the slot to it. All work past the
        /// initial skill pick is deferred to after the next fixed update.
        /// </summary>
        private void SetBaseSkillSlotFeatures()
        {
            // Any SkillItem left on this object is removed before a skill component is chosen.
            RemoveComponentIfExist();
            UserSkill _userSkill = null;
            // After the loop, _userSkill holds the last entry enumerated. With no user skills it
            // stays null, and SkillType keeps its previous value.
            foreach (var item in _pouSmash.UserData.UserSkills)
            {
                _userSkill = item.Value;
            }
            if (_userSkill!=null)
            {
                SkillType = (PlayerSkillTypes)_userSkill.skillId;
            }
            // Everything inside runs after the next fixed update, so the episode, tutorial step
            // and bonus-level state are read at that later time.
            PouSmash.Instance.DoAfterFixedUpdate(() =>
            {
                switch (PouSmash.Instance.EpisodeController.CurrentEpisode)
                {

                    // Each case follows one pattern. It takes the episode's skill from UserSkills
                    // when present, and otherwise logs and keeps the earlier SkillType. It adds
                    // the component only if missing, so repeated enables reuse it. Then it sets
                    // the component's skill type and pooled prefab, subscribes to used events,
                    // sets the disabled icon and makes a click call UseSkill.
                    case EpisodeTypes.Terra:

                        if (_pouSmash.UserData.UserSkills.ContainsKey(PlayerSkillTypes.Sand))
                        {
                            _userSkill = _pouSmash.UserData.UserSkills[PlayerSkillTypes.Sand];
                            SkillType = (PlayerSkillTypes)_userSkill.skillId;
                        }
                        else
                        {
                            Debug.LogError("Something went wrong with the player skill SAND");
                        }
                        if (gameObject.GetComponent<TerraStrike>() == null)
                        {
                            terraStrike = gameObject.AddComponent<TerraStrike>();
                        }
                        else
                        {
                            terraStrike = gameObject.GetComponent<TerraStrike>();
                        }
                        terraStrike.PlayerSkillType = PlayerSkillTypes.Sand;
                        terraStrike.TerraStrikeObject = ObjectPoolManager.Instance.PoolList[12].ItemPrefab;
                        // One subscription per setup; each teardown path removes one, which keeps
                        // enable and disable balanced.
                        SkillItem.SkillUsedEvent += SkillUsedEvent;
                        DisabledSkillIcon.sprite = PouSmash.Instance.GeneralSpriteHandler.GetDisabledSkillIconnWithId(SkillType);
                        ButtonObject.onClick.AddListener(terraStrike.UseSkill);

                        break;
                    case EpisodeTypes.Suicide:
                        if (_pouSmash.UserData.UserSkills.ContainsKey(PlayerSkillTypes.Suicide))
                        {
                            _userSkill = _pouSmash.UserData.UserSkills[PlayerSkillTypes.Suicide];
                            SkillType = (PlayerSkillTypes)_userSkill.skillId;
                        }
                        else
                        {
                            Debug.LogError("Something went wrong with the player skill SUICIDE");
                        }
                        if (gameObject.GetComponent<GreenDeath>() == null)
                        {
                            greenDeath = gameObject.AddComponent<GreenDeath>();
                            Debug.LogError("Component does not exist.");

                        }
                        else
                        {
                            greenDeath = gameObject.GetComponent<GreenDeath>();
                            Debug.LogError("Component exists.");
                        }
                        greenDeath.PlayerSkillType = PlayerSkillTypes.Suicide;
                        greenDeath.GreenDeathObject = ObjectPoolManager.Instance.PoolList[13].ItemPrefab;
                        SkillItem.SkillUsedEvent += SkillUsedEvent;
                        DisabledSkillIcon.sprite = PouSmash.Instance.GeneralSpriteHandler.GetDisabledSkillIconnWithId(SkillType);
                        ButtonObject.onClick.AddListener(greenDeath.UseSkill);

                        break;
                    case EpisodeTypes.Animals:

                        if (_pouSmash.UserData.UserSkills.ContainsKey(PlayerSkillTypes.Animals))
                        {
                            _userSkill = _pouSmash.UserData.UserSkills[PlayerSkillTypes.Animals];
                            SkillType = (PlayerSkillTypes)_userSkill.skillId;
                        }
                        else
                        {
                            Debug.LogError("Something went wrong with the player skill ANIMALS");
                        }
                        // Same add-or-reuse choice as the other cases, written as a conditional
                        // expression.
                        stampede = gameObject.GetComponent<Stampede>() == null ? gameObject.AddComponent<Stampede>() : gameObject.GetComponent<Stampede>();
                        stampede.PlayerSkillType = PlayerSkillTypes.Animals;
                        stampede.StampedeObject = ObjectPoolManager.Instance.PoolList[9].ItemPrefab;
                        SkillItem.SkillUsedEvent += SkillUsedEvent;
                        DisabledSkillIcon.sprite = PouSmash.Instance.GeneralSpriteHandler.GetDisabledSkillIconnWithId(SkillType);
                        ButtonObject.onClick.AddListener(stampede.UseSkill);
                        break;

                }


                // Runs for every episode, including any without a case above. In that case no
                // click listener or used-event handler exists, but the icon and cooldown are still
                // prepared.
                CoolDownImage.gameObject.SetActive(false);
                SkillIcon.sprite = _pouSmash.GeneralSpriteHandler.GetSkillIconWithId(SkillType);

                // The cooldown comes from the skill's stats, indexed by the user's level of
                // SkillType cast to byte.
                _skillCoolDownAmount = _pouSmash.Skills[SkillType].SkillStats[(byte)_pouSmash.UserData.UserSkills[SkillType].level].cooldown;
                // The button is usable only past tutorial step 7 and outside bonus levels. For
                // example, step 7 keeps it disabled, and step 8 on a normal level enables it.
                var _IsSkillButtonAvailableInEpisode = (int)_pouSmash.TutorialManager.CurrentTutorialStep > 7;
                SetSkillButtonStatus(!_pouSmash.LevelController.IsBonusLevel() && _IsSkillButtonAvailableInEpisode);
            });
        }

        /// <summary>
        /// Shows exactly one of the normal and disabled icons. Disabling the Button component stops
        /// it from handling clicks but keeps its listeners.
        /// </summary>
        public void SetSkillButtonStatus(bool isEnabled)
        {
            DisabledSkillIcon.gameObject.SetActive(!isEnabled);
            SkillIcon.gameObject.SetActive(isEnabled);
            SkillIcon.enabled = isEnabled;
            ButtonObject.enabled = isEnabled;
        }

        /// <summary>
        /// Receives uses of every skill. Only the type is checked, so the success flag and level
        /// values are ignored and an unsuccessful use of this skill still starts the cooldown.
        /// </summary>
        private void SkillUsedEvent(bool isSuccessful, PlayerSkillTypes spelType, int currentLevel, int currentLevelId)
        {
            // The reset comes before the type check, so it happens for events of any skill type.
            CoolDownImage.fillAmount = 1;
            if (SkillType == spelType)
            {
                if (IsCoolDownActive)
                {
                    ButtonObject.enabled = false;

                    if (_skillSlotCoolDownCoroutine != null)
                    {
                        MELRETRACoroutineController.StopChildCoroutine(_skillSlotCoolDownCoroutine);
                        _skillSlotCoolDownCoroutine = null;
                    }
                    // Any running cooldown is stopped first, so at most one drains the fill at a
                    // time.
                    _skillSlotCoolDownCoroutine = MELRETRACoroutineController.StartChildCoroutine(SkillSlotCoolDownCoroutine());
                }
            }
        }

        private void RemoveComponentIfExist()
        {
            gameObject.RemoveComponentIfExists<SkillItem>();
        }

        /// <summary>
        /// Each fixed step subtracts fixedDeltaTime / _skillCoolDownAmount from the fill, so the
        /// drain lasts about _skillCoolDownAmount seconds of fixed-update time. For example, with
        /// 0.02 and a cooldown of 10, the pace is 0.002, and about 500 steps take the fill from 1
        /// down to the 0.002 threshold.
        /// </summary>
        private IEnumerator SkillSlotCoolDownCoroutine()
        {
            SkillIcon.enabled = false;
            CoolDownImage.gameObject.SetActive(true);
            DisabledSkillIcon.gameObject.SetActive(true);
            float pace = Time.fixedDeltaTime / _skillCoolDownAmount;
            while (CoolDownImage.fillAmount > 0.002f)
            {
                // While paused, the coroutine waits for unpause before the next step, so pause
                // time does not drain the fill.
                if (PouSmash.Instance.GamePanelView.IsGamePaused)
                {
                    yield return new WaitUntil(() => !_pouSmash.GamePanelView.IsGamePaused);
                }

                yield return new WaitForFixedUpdate();
                CoolDownImage.fillAmount = CoolDownImage.fillAmount - pace;
            }
            // Restores the ready state: normal icon shown, button enabled, fill back to full.
            CoolDownImage.gameObject.SetActive(false);
            DisabledSkillIcon.gameObject.SetActive(false);
            SkillIcon.enabled = true;
            ButtonObject.enabled = true;
            CoolDownImage.fillAmount = 1;
            // Clearing the handle marks that no cooldown runs, so the next used event simply
            // starts a new one.
            if (_skillSlotCoolDownCoroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(_skillSlotCoolDownCoroutine);
                _skillSlotCoolDownCoroutine = null;
            }
        }
    }
}
