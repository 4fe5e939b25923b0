/*
 * Runs a staged tutorial as a state machine driven by two counters. CurrentTutorialStep picks a
 * stage handler in SetTutorialState, and CurrentTutorialStepPoint picks the case inside that
 * handler. Each case highlights UI, dims the screen and sets filter values, then subscribes a
 * one-shot handler to a game, wave or navigation event. When a matching event arrives, the handler
 * unsubscribes itself and calls ProceedToNextStep, which increments the point and runs the same
 * stage handler again. A stage's last case moves to the next stage at point 0 and sends the step
 * to the server. Highlighted elements are drawn above the dim overlay by temporary override
 * Canvases, which are tracked so resets can remove them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Raldadex;
using Assets.Scripts.Game;
using Assets.Scripts.Game.Behaviours;
using Assets.Scripts.Game.CharacterBehaviours;
using Assets.Scripts.Game.CharacterBehaviours.Bosses;
using Assets.Scripts.Game.Controllers;
using Assets.Scripts.Game.Manager;
using Assets.Scripts.Game.Skills;
using Assets.Scripts.Game.Spells;
using Assets.Scripts.Game.Views;
using Assets.Scripts.Helpers.Requests.User;
using Assets.Scripts.Navigation;
using Assets.Scripts.Tutorial.Instructions;
using Assets.Scripts.Tutorial.Popup;
using Assets.Scripts.Views.Popups;
using Assets.Scripts.DTOs;
using BestHTTP;
using I2.Loc;
using LitJson;
using PouSmashLibrary.Data.Helpers.Enums;
using SRF;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Tutorial
{
    /// <summary>
    /// Tutorial Manager class to manage all tutorial operations
    /// </summary>
    public class TutorialManager : MonoBehaviour
    {
        #region Public/Private Mebers

        // Tutorial Step Actions
        public static event Action<TutorialSteps> TutorialStepChanged;

        // Tutorial Popup Open/Close Operations
        public event Action TutorialPopupOperationsStarted;
        /// <summary>
        /// Raised when a stage has finished showing its tutorial popup before a level and has begun
        /// watching that level, which happens in FirstFight, BewareTheHumans and UnlockSkill.
        /// </summary>
        public event Action TutorialPopupOperationsCompleted;

        // Tutorial Step Operations (Used for different steps on same tutorial step. Not persistent)
        private TutorialSteps _currentTutorialStep;
        /// <summary>
        /// Index of the case to run inside the current stage handler. Handlers also write to it
        /// directly to skip or repeat cases. ProceedToNextStep increments before dispatching, so a
        /// handler sets one less than the case it wants: setting 3 and then proceeding runs case 4.
        /// </summary>
        [HideInInspector]
        public int CurrentTutorialStepPoint;

        // Views
        public View_Tutorial_Instructions TutorialInstructionsView;
        /// <summary>
        /// Markers point at or drag between targets. Stages also reparent ImageMarker so it follows
        /// a moving enemy.
        /// </summary>
        public View_Tutorial_Markers TutorialMarkersView;
        public View_Tutorial_Popup TutorialPopupView;
        /// <summary>
        /// The two containers are switched on and off together with this object by ShowTutorial and
        /// HideTutorial.
        /// </summary>
        public Transform TransformContainerBackground;
        public Transform TransformContainerForeground;
        /// <summary>
        /// Full-screen dimming image. Stages change its opacity, and the connection handlers toggle
        /// the Image component itself rather than its GameObject.
        /// </summary>
        public Image ImageTransparentBg;
        /// <summary>
        /// Sized and positioned by ShowTransparentBgMask to mark out one area of the dimmed screen.
        /// </summary>
        public Image ImageTransparentBgMask;

        /// <summary>
        /// Set by InitializeTutorialManager. Stage handlers and UnregisterAllTutorialSpecificEvents
        /// dereference it, so initialisation has to happen before any stage runs or before the
        /// object is disabled.
        /// </summary>
        private PouSmash _pouSmash;

        // Checks
        private ContentType _forcedContentType;
        /// <summary>
        /// Event filters checked by the Common_ and stage handlers. A filter applies only while its
        /// value is greater than zero, so ResetForcedVariables turns it off by setting Empty/None
        /// or -1 and the handler then accepts any argument.
        /// </summary>
        private EpisodeTypes _forcedEpisodeType;
        private PlayerSpellTypes _forcedSpellType;
        private LevelResults _forcedLevelResult;
        private TutorialPopupTypes _forcedTutorialPopupType;
        private int _forcedLevelId;
        private int _forcedWaveId;
        /// <summary>
        /// Once true, CheckTutorialPopupWillOpen returns false, so replaying the level opens no
        /// second tutorial popup. It stays set until the next stage's reset.
        /// </summary>
        private bool _forcedPassTutorial;

        // Tutorial Specific Variables
        private BaseEnemyBehaviour _civilianBehaviour;
        /// <summary>
        /// Also filled by UnlockSkill_BossInstantiated. This lets BossFight case 0 skip waiting for
        /// the boss to spawn when the boss is already known and still alive.
        /// </summary>
        private StandardBossBehaviour _bossFightBossBehaviour;
        /// <summary>
        /// Records whether the boss enraged or attacked. After a failed level,
        /// BossFight_GameStarting uses it to choose between finishing the stage and restarting it
        /// from case 0.
        /// </summary>
        private bool _bossFightBossAttacked;
        /// <summary>
        /// The first enemy spawned after wave 1 starts in FirstFight. The marker is parented to it
        /// so the arrow moves with the enemy.
        /// </summary>
        private BaseEnemyBehaviour _smashableEnemyBehaviour;
        /// <summary>
        /// Captured in LearnSpell case 2 and reused in case 3, so case 3 does not search the scene
        /// again.
        /// </summary>
        private SpellSlotItem[] _spellSlotItems;
        private Transform _transformSpellContainerLeft;
        private Transform _transformSpellContainerRight;
        private ShieldItemView[] _purchaseShieldItemViews;
        /// <summary>
        /// Makes UnlockSkill case 4 wait 2 seconds only on its first run. Re-entries point at the
        /// skill slot at once, and case 5 clears the flag.
        /// </summary>
        private bool _isAlreadyWaitedSkillUse;
        private SpellItemView[] _upgradeSpellItemViews;

        /// <summary>
        /// Cache of GameObject.Find results keyed by name. The first successful lookup is stored
        /// and reused, and failed lookups are not cached.
        /// </summary>
        private Dictionary<string, Transform> _poolTransforms = new Dictionary<string, Transform>();
        /// <summary>
        /// Objects that received a temporary Canvas, in the order they were added.
        /// DisableLatestOverrideLayerSorting relies on that order to drop only the newest
        /// highlight.
        /// </summary>
        private List<GameObject> _overrideLayerSortingObjects = new List<GameObject>();

        /// <summary>
        /// Default overlay tint: white at alpha 150 of 255, about 59% opaque.
        /// ResetTransparentBgOpacity restores it after a case changes the opacity.
        /// </summary>
        private readonly Color32 _transparentBgInitialColor = new Color32(255, 255, 255, 150);
        private readonly Vector2 _uiCanvasOffset = Vector2.left * 10;

        // Layers
        private readonly string _foregroundLayerName = "Foreground";

        // Game Objects
        private readonly string _mainMenuWorld = "world_v7_0";
        /// <summary>
        /// Scene object names looked up through FindAndReturnAppropriateTransform. They must match
        /// the hierarchy names exactly, because GameObject.Find compares the name as given.
        /// </summary>
        private readonly string _mainMenuWorldFirstChakra = "FirstChakraPanel(Clone)";
        private readonly string _mainMenuSmashButton = "MainMenuSmashButton";
        private readonly string _mainMenuUpgradeButton = "MainMenuUpgradeButton";
        private readonly string _upgradeSpellsButton = "SpellsButton";

        private readonly string _mapFirstChakraButton = "FirstChakraButton";
        private readonly string _mapStoryModeButton = "CampaignButton";
        private readonly string _mapSurvivalButton = "SurvivalButton";

        private readonly string _mapFirstPin = "LevelItem_1";
        private readonly string _mapFourthPin = "LevelItem_4";

        private readonly string _gameSkillSlot = "SkillSlot";
        private readonly string _gameSpellContainerLeft = "SpellContainer_Left";
        private readonly string _gameSpellContainerRight = "SpellContainer_Right";
        private readonly string _gamePlayButton = "PlayButton";
        private readonly string _gameBaseHealth = "BaseHealth";
        private readonly string _gameShieldWatchVideoButton = "BuyWithVideoButton";

        #endregion

        #region Tutorial

        /// <summary>
        /// Assigning the step logs it and raises TutorialStepChanged on every set, even when the
        /// value is unchanged. SetTutorialState is not called here, so callers dispatch separately.
        /// </summary>
        public TutorialSteps CurrentTutorialStep
        {
            get
            {
				return _currentTutorialStep;
            }
            set
            {
                _currentTutorialStep = value;
                
                Debug.LogWarning("Current Tutorial Step: " + _currentTutorialStep);
                if(TutorialStepChanged != null)
                    TutorialStepChanged(value);
            }
        }

        #endregion

        #region MonoBehaviour

        /// <summary>
        /// ShowTutorial activates this GameObject, so ContinueToTutorial and pause events are
        /// hooked whenever the tutorial is visible.
        /// </summary>
        private void OnEnable()
        {
            RegisterEvents();
        }

        /// <summary>
        /// Hiding the tutorial clears both the persistent hooks and every stage-specific
        /// subscription. The stage-specific part dereferences _pouSmash.
        /// </summary>
        private void OnDisable()
        {
            UnregisterEvents();
            UnregisterAllTutorialSpecificEvents();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Entry point: it stores the game root, makes the tutorial visible, then runs the stage at
        /// whatever point CurrentTutorialStepPoint holds, which starts at 0 unless something has
        /// set it.
        /// </summary>
        public void InitializeTutorialManager(PouSmash pouSmash)
        {
            _pouSmash = pouSmash;

            ShowTutorial();
            SetTutorialState(CurrentTutorialStep);
        }

        public void ShowTutorial()
        {
            TransformContainerBackground.gameObject.SetActive(true);
            TransformContainerForeground.gameObject.SetActive(true);

            gameObject.SetActive(true);
        }

        public void HideTutorial()
        {
            TransformContainerBackground.gameObject.SetActive(false);
            TransformContainerForeground.gameObject.SetActive(false);

            gameObject.SetActive(false);
        }

        /// <summary>
        /// Clears the filters, the instruction text and markers, and all override canvases. It does
        /// not change the overlay's visibility or opacity, so stages hide or reset the overlay
        /// themselves before advancing.
        /// </summary>
        private void ResetAllVariables()
        {
            ResetForcedVariables();
            DisableTutorialObjects();
            DisableAllOverrideLayerSortings();
        }

        private void ResetForcedVariables()
        {
            _forcedContentType = ContentType.Empty;
            _forcedEpisodeType = EpisodeTypes.Empty;
            _forcedSpellType = PlayerSpellTypes.Empty;
            _forcedLevelResult = LevelResults.Empty;
            _forcedTutorialPopupType = TutorialPopupTypes.None;

            // -1 fails the "> 0" checks in the level and wave handlers, so any level or wave id
            // matches.
            _forcedLevelId = -1;
            _forcedWaveId = -1;

            _forcedPassTutorial = false;
        }

        private void DisableTutorialObjects()
        {
            // Removes only the guide visuals (instruction box, pointing and dragging markers).
            // Overlay and canvases are left untouched.
            TutorialInstructionsView.DisableInstructionsObject();
            TutorialMarkersView.StopPointOut();
            TutorialMarkersView.StopDrag();
        }

        #endregion

        #region Common Private Methods

        /// <summary>
        /// Answers whether a tutorial popup will show before the given level, and if so announces
        /// it. Because &amp;&amp; binds tighter than ||, it returns false when the pass flag is set
        /// or when no pair matches. The pairs are (FirstFight, 1), (UnlockSkill, 10) and
        /// (BewareTheHumans, 8). Example: step BewareTheHumans with level 8 makes the third clause
        /// false, so the event fires and true is returned.
        /// </summary>
        public bool CheckTutorialPopupWillOpen(int levelId)
        {
            if(this._forcedPassTutorial
                || (CurrentTutorialStep != TutorialSteps.FirstFight || levelId != 1)
                && (CurrentTutorialStep != TutorialSteps.UnlockSkill || levelId != 10)
                && (CurrentTutorialStep != TutorialSteps.BewareTheHumans || levelId != 8))
                return false;

            // Any stage case waiting on TutorialPopupOperationsStarted advances synchronously
            // here, before the caller receives true.
            FireTutorialPopupOperationsStarted();
            return true;
        }

        /// <summary>
        /// Common path for every one-shot handler and for the instruction view's continue action.
        /// The stage handler runs again even when nothing else changed, so each case must be safe
        /// to enter once per increment.
        /// </summary>
        private void ProceedToNextStep()
        {
            CurrentTutorialStepPoint++;
            SetTutorialState(CurrentTutorialStep);
        }

        /// <summary>
        /// Steps without a case, such as TutorialCompleted, do nothing, so a finished tutorial
        /// stays idle even if this is called.
        /// </summary>
        private void SetTutorialState(TutorialSteps tutorialStep)
        {
            switch (tutorialStep)
            {
                case TutorialSteps.FirstInformation:
                    TutorialState_FirstInformation();
                    break;
                case TutorialSteps.FirstFight:
                    TutorialState_FirstFight();
                    break;
                case TutorialSteps.LearnSpell:
                    TutorialState_LearnSpell();
                    break;
                case TutorialSteps.UpgradeSpell:
                    TutorialState_UpgradeSpell();
                    break;
                case TutorialSteps.UnlockSpell:
                    TutorialState_UnlockSpell();
                    break;
                case TutorialSteps.BewareTheHumans:
                    TutorialState_BewareTheHumans();
                    break;
                case TutorialSteps.PurchaseShield:
                    TutorialState_PurchaseShield();
                    break;
                case TutorialSteps.UnlockSkill:
                    TutorialState_UnlockSkill();
                    break;
                case TutorialSteps.BossFight:
                    TutorialState_BossFight();
                    break;
                case TutorialSteps.UnlockSurvival:
                    TutorialState_UnlockSurvival();
                    break;
                case TutorialSteps.UpgradeHomeBase:
                    TutorialState_UpgradeHomeBase();
                    break;
            }
        }

        /// <summary>
        /// Moves to the next enum value numerically. Callers pass -1 and then call
        /// ProceedToNextStep, so the point goes from -1 to 0 and the new stage starts at case 0.
        /// The property setter raises TutorialStepChanged before the reset runs.
        /// </summary>
        private void IncreaseTutorialStep(int nextTutorialStartStepPoint)
        {
            CurrentTutorialStep += 1;
            CurrentTutorialStepPoint = nextTutorialStartStepPoint;
            ResetAllVariables();
        }

        private void SaveUserTutorialStep()
        {
            // The step is read at send time. The local copy is only updated in the callback, after
            // a successful response.
            UserRequestHelper.SetUserTutorialStep((int) CurrentTutorialStep, OnSetUserTutorialStepRequestFinished);
        }

        private void OnSetUserTutorialStepRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            // Status 200 and 0 both count as success. Any other status has its body parsed as a
            // BaseDTO so the server return code can be logged, and local progress is left
            // unchanged.
            if (response.StatusCode != 200 && response.StatusCode != 0)
            {
                var jsonReader = new JsonReader(response.DataAsText);
                var returnCode = JsonMapper.ToObject<BaseDTO>(jsonReader).ServerReturnCode;
                Debug.LogError("Tutorial Manager -> Couldnt save tutorial data. Error > " + returnCode);
                return;
            }

            // CurrentTutorialStep is read when the response arrives, so it records the step
            // current at that moment.
            _pouSmash.UserData.UserProgress.MaxAchievedTutorialStep = (int)CurrentTutorialStep;
        }

        /// <summary>
        /// With returnFromPool false the cache is bypassed but still filled on first success. A
        /// miss returns null without caching, and callers in this class use the result directly, so
        /// the named object has to exist when the case runs.
        /// </summary>
        private Transform FindAndReturnAppropriateTransform(string fullName, bool returnFromPool = true)
        {
            if (_poolTransforms.ContainsKey(fullName) && returnFromPool)
                return _poolTransforms[fullName];

            var go = GameObject.Find(fullName);
            if (go == null)
                return null;

            if (!_poolTransforms.ContainsKey(fullName))
                _poolTransforms.Add(fullName, go.transform);
            return go.transform;
        }

        private void SetTimeScale(float timeScale)
        {
            Time.timeScale = timeScale;
        }

        #endregion

        #region Layers and Transparent BG Handling Methods

        /// <summary>
        /// Lifts an element above the dim overlay by adding a Canvas with override sorting on the
        /// Foreground layer. Higher sortingOrder draws on top: LearnSpell uses 150 for the spell
        /// icon and 125 for its target slot. A GraphicRaycaster makes the lifted element receive
        /// clicks.
        /// </summary>
        private void EnableOverrideLayerSorting(GameObject targetGo, int sortingOrder, bool clickable)
        {
            if (!_overrideLayerSortingObjects.Contains(targetGo))
                _overrideLayerSortingObjects.Add(targetGo);

            // An object that already has a Canvas is still recorded, but its Canvas is not
            // modified.
            if(targetGo.GetComponent<Canvas>() != null)
                return;

            var canvas = targetGo.AddComponent<Canvas>();
            canvas.overrideSorting = true;
            canvas.sortingLayerName = _foregroundLayerName;
            canvas.sortingOrder = sortingOrder;

            if (clickable)
                targetGo.AddComponent<GraphicRaycaster>();
        }

        /// <summary>
        /// The GraphicRaycaster goes first because it requires a Canvas on the same object, so
        /// Unity will not remove the Canvas while the raycaster remains.
        /// </summary>
        private void DisableOverrideLayerSorting(GameObject targetGo)
        {
            if (_overrideLayerSortingObjects.Contains(targetGo))
                _overrideLayerSortingObjects.Remove(targetGo);

            if (targetGo.GetComponent<Canvas>() == null)
                return;

            targetGo.RemoveComponentIfExists<GraphicRaycaster>();
            targetGo.RemoveComponentIfExists<Canvas>();
        }

        private void DisableAllOverrideLayerSortings()
        {
            if (_overrideLayerSortingObjects.Count <= 0)
                return;

            // Runs backwards because each call removes the current entry from the same list. Going
            // forwards would skip elements.
            for (var i = _overrideLayerSortingObjects.Count - 1; i >= 0; i--)
                DisableOverrideLayerSorting(_overrideLayerSortingObjects[i]);
        }

        private void DisableLatestOverrideLayerSorting()
        {
            if (_overrideLayerSortingObjects.Count <= 0)
                return;

            // Drops only the most recently lifted element, so an earlier highlight from the same
            // stage can stay visible.
            DisableOverrideLayerSorting(_overrideLayerSortingObjects.Last());
        }

        /// <summary>
        /// A positive delay defers activation through DoAfterGivenTime. Zero or a negative value
        /// activates at once.
        /// </summary>
        private void ShowTransparentBg(float delayTimeBeforeOpen = 0)
        {
            if (delayTimeBeforeOpen <= 0)
            {
                ImageTransparentBg.gameObject.SetActive(true);
                return;
            }

            MELRETRACoroutineController.DoAfterGivenTime(delayTimeBeforeOpen, () => ImageTransparentBg.gameObject.SetActive(true));
        }

        private void HideTransparentBg(float delayTimeBeforeClose = 0)
        {
            if (delayTimeBeforeClose <= 0)
            {
                ImageTransparentBg.gameObject.SetActive(false);
                return;
            }

            MELRETRACoroutineController.DoAfterGivenTime(delayTimeBeforeClose, () => ImageTransparentBg.gameObject.SetActive(false));
        }

        private void ShowTransparentBgMask(Vector2 size, Vector2 position)
        {
            ImageTransparentBgMask.rectTransform.sizeDelta = size;
            ImageTransparentBgMask.rectTransform.position = position;
            ImageTransparentBgMask.gameObject.SetActive(true);
        }

        private void HideTransparentBgMask()
        {
            ImageTransparentBgMask.gameObject.SetActive(false);
        }

        /// <summary>
        /// Opacity 0 keeps the overlay active but invisible. FirstFight and FirstInformation use
        /// this to keep the overlay in place without darkening the screen.
        /// </summary>
        private void SetTransparentBgOpacity(byte opacity)
        {
            ImageTransparentBg.color = new Color32(255, 255, 255, opacity);
        }

        private void ResetTransparentBgOpacity()
        {
            ImageTransparentBg.color = _transparentBgInitialColor;
        }

        #endregion

        #region Event Handling Methods

        private void RegisterEvents()
        {
            // These two hooks live for as long as the object is enabled. All stage-specific hooks
            // are added case by case and removed by UnregisterAllTutorialSpecificEvents.
            TutorialInstructionsView.ContinueToTutorial += ProceedToNextStep;
            GamePanelView.GamePausedEvent += OnGamePausedEvent;
        }

        private void UnregisterEvents()
        {
            TutorialInstructionsView.ContinueToTutorial -= ProceedToNextStep;
            GamePanelView.GamePausedEvent -= OnGamePausedEvent;
        }

        private void UnregisterAllTutorialSpecificEvents()
        {
            // Removes every stage handler this class can add, whether or not it is currently
            // subscribed. Removing a delegate that is not attached does nothing in C#.
            Nav.Popup.Opening -= Common_PopupOpening;
            Nav.Popup.Opened -= Common_PopupOpened;
            Nav.Popup.Closing -= Common_PopupClosing;
            Nav.Popup.Closed -= Common_PopupClosed;

            Nav.Panel.Opening -= Common_PanelOpening;
            Nav.Panel.Opened -= Common_PanelOpened;

            TutorialPopupView.TutorialPopupClosed -= Common_TutorialPopupClosed;
            TutorialPopupOperationsStarted -= Common_TutorialPopupOperationsStarted;

            LevelController.LevelStarted -= Common_LevelStarted;
            LevelController.LevelCompleted -= Common_LevelCompleted;

            SpellScreenView.UpgradeSpellStarted -= UpgradeSpell_UpgradeSpellStarted;
            SpellScreenView.UpgradeSpellCompleted -= UpgradeSpell_UpgradeSpellCompleted;

            SpellSlotItem.DragSpellStarted -= SecondFight_DragSpellStarted;
            SpellSlotItem.DragSpellCompleted -= SecondFight_DragSpellCompleted;
            SpellBaseSlot.DropSpellCompleted -= SecondFight_DropSpellCompleted;
            SpellItem.SpellIsUsedEvent -= SecondFight_SpellIsUsedEvent;

            SkillItem.SkillUsedEvent -= UnlockSkill_SkillUsedEvent;
            LevelController.LevelCompleted -= UnlockSkill_LevelCompleted;

            ShieldItemView.PurchaseShieldStarted -= PurchaseShield_PurchaseShieldStarted;
            ShieldItemView.PurchaseShieldCompleted -= PurchaseShield_PurchaseShieldCompleted;

            WaveManager.WaveStarted -= Common_WaveStarted;

            WaveManager.EnemyInstantiated -= FirstFight_EnemyInstantiated;
            BaseEnemyBehaviour.EnemyDeathStarted -= FirstFight_EnemyDeathStarted;

            WaveManager.EnemyInstantiated -= BewareTheHumans_EnemyInstantiated;

            GameTypeSelectionPopupView.SurvivalModeUnlockedPopupClosed -= UnlockSurvival_SurvivalModeUnlockedPopupClosed;

            WaveManager.BossInstantiated -= UnlockSkill_BossInstantiated;

            WaveManager.BossInstantiated -= BossFight_BossInstantiated;
            AniBossBehaviour.AttackStarted -= BossFight_OnAniAttackStarted;

            BaseHeroBehaviour.GetDamaged -= SecondFight_GetDamaged;

            // These two views are reached through _pouSmash, so this method cannot run before
            // InitializeTutorialManager has set it.
            _pouSmash.MapPanelView.EpisodeScreenLoaded -= Common_EpisodeScreenLoaded;

            _pouSmash.GamePanelView.GameStarting -= Common_GameStarting;
            _pouSmash.GamePanelView.GameStarting -= BossFight_GameStarting;
        }

        private void CreaConnectionHelper_BadConnectionOccured()
        {
            // If tutorial steps are complete, return from here
            if ((int)CurrentTutorialStep >= 100) 
                return;

            // Prevent user to touch the screen
            ImageTransparentBg.enabled = false;
            // Drops all waiting handlers and visuals. The step and point stay as they are, so the
            // improved-connection handler can rebuild the same case.
            UnregisterAllTutorialSpecificEvents();

            // Reset all variables
            ResetAllVariables();
        }

        private void CreaConnectionHelper_BadConnectionImproved()
        {
            // If tutorial steps are complete, return from here
            if ((int)CurrentTutorialStep >= 100) 
                return;

            // State tutorial again
            ImageTransparentBg.enabled = true;
            // Running the current case again re-subscribes the handlers it waits on, because the
            // bad-connection path removed them all.
            SetTutorialState(CurrentTutorialStep);
        }

        /// <summary>
        /// Keeps marker animations in step with the game's pause state.
        /// </summary>
        protected void OnGamePausedEvent(bool isGamePaused)
        {
            if(isGamePaused)
                TutorialMarkersView.PauseMarkerObject();
            else
                TutorialMarkersView.ResumeMarkerObject();
        }

        #region Nav Events

        /// <summary>
        /// Pattern shared by the Common_ navigation handlers: ignore non-matching content while a
        /// content filter is set, and unsubscribe only on a match. Opening and Closing handlers
        /// only clear guide visuals and canvases, and the paired Opened or Closed handler advances
        /// the step.
        /// </summary>
        private void Common_PanelOpening(ContentType contentType)
        {
            if (_forcedContentType > 0 && _forcedContentType != contentType)
                return;
            Nav.Panel.Opening -= Common_PanelOpening;

            DisableTutorialObjects();
            DisableAllOverrideLayerSortings();
        }

        /// <summary>
        /// Advances once the filtered panel has finished opening, after the matching Opening
        /// handler has already cleared the highlights.
        /// </summary>
        private void Common_PanelOpened(ContentType contentType)
        {
            if (_forcedContentType > 0 && _forcedContentType != contentType)
                return;
            Nav.Panel.Opened -= Common_PanelOpened;
            
            ProceedToNextStep();
        }

        private void Common_PanelClosing(ContentType contentType)
        {
            if (_forcedContentType > 0 && _forcedContentType != contentType)
                return;
            Nav.Panel.Closing -= Common_PanelClosing;

            DisableTutorialObjects();
            DisableAllOverrideLayerSortings();
        }

        private void Common_PanelClosed(ContentType contentType)
        {
            if (_forcedContentType > 0 && _forcedContentType != contentType)
                return;
            Nav.Panel.Closed -= Common_PanelClosed;

            ProceedToNextStep();
        }

        /// <summary>
        /// Clearing highlights on Opening keeps the lifted buttons from drawing over the popup that
        /// is appearing.
        /// </summary>
        private void Common_PopupOpening(ContentType contentType)
        {
            if (_forcedContentType > 0 && _forcedContentType != contentType)
                return;
            Nav.Popup.Opening -= Common_PopupOpening;

            DisableTutorialObjects();
            DisableAllOverrideLayerSortings();
        }

        /// <summary>
        /// Advances once the filtered popup has opened.
        /// </summary>
        private void Common_PopupOpened(ContentType contentType)
        {
            if (_forcedContentType > 0 && _forcedContentType != contentType)
                return;
            Nav.Popup.Opened -= Common_PopupOpened;

            ProceedToNextStep();
        }

        private void Common_PopupClosing(ContentType contentType)
        {
            if (_forcedContentType > 0 && _forcedContentType != contentType)
                return;
            Nav.Popup.Closing -= Common_PopupClosing;

            DisableTutorialObjects();
            DisableAllOverrideLayerSortings();
        }

        /// <summary>
        /// Advances once the filtered popup has closed.
        /// </summary>
        private void Common_PopupClosed(ContentType contentType)
        {
            if (_forcedContentType > 0 && _forcedContentType != contentType)
                return;

            Nav.Popup.Closed -= Common_PopupClosed;

            ProceedToNextStep();
        }

        #endregion

        #region Tutorial Popup Events

        /// <summary>
        /// Fired from CheckTutorialPopupWillOpen. Subscribing here is how a stage waits for the
        /// level that carries its tutorial popup to start loading.
        /// </summary>
        private void Common_TutorialPopupOperationsStarted()
        {
            TutorialPopupOperationsStarted -= Common_TutorialPopupOperationsStarted;
            ProceedToNextStep();
        }

        /// <summary>
        /// Only the popup type the stage opened advances it, while a popup filter is set.
        /// </summary>
        private void Common_TutorialPopupClosed(TutorialPopupTypes tutorialPopupType)
        {
            if (_forcedTutorialPopupType > 0 && _forcedTutorialPopupType != tutorialPopupType)
                return;
            TutorialPopupView.TutorialPopupClosed -= Common_TutorialPopupClosed;

            ProceedToNextStep();
        }

        #endregion

        #region MapPanel Events

        /// <summary>
        /// Filters on episode type and advances once the map move finishes.
        /// </summary>
        private void Common_EarthMapRotateCompleted(EpisodeTypes episodeType)
        {
            if (_forcedEpisodeType > 0 && _forcedEpisodeType != episodeType)
                return;

            _pouSmash.MapPanelView.IslandMapController.IslandMapMoveCompleted -= Common_EarthMapRotateCompleted;
            ProceedToNextStep();
        }

        private void Common_EpisodeScreenLoaded()
        {
            _pouSmash.MapPanelView.EpisodeScreenLoaded -= Common_EpisodeScreenLoaded;
            ProceedToNextStep();
        }

        #endregion

        #region GamePanel Events

        /// <summary>
        /// Advances when a game for the forced level starts. PurchaseShield sets the id to -1 so
        /// that any level matches.
        /// </summary>
        private void Common_GameStarting(EpisodeTypes episodeType, int levelId)
        {
            if (_forcedLevelId > 0 && _forcedLevelId != levelId)
                return;
            _pouSmash.GamePanelView.GameStarting -= Common_GameStarting;

            ProceedToNextStep();
        }

        private void Common_LevelStarted(EpisodeTypes episodeType, int levelId)
        {
            if (_forcedLevelId > 0 && _forcedLevelId != levelId)
                return;
            LevelController.LevelStarted -= Common_LevelStarted;

            ProceedToNextStep();
        }

        /// <summary>
        /// Both level id and result must match their active filters. For example, level 1 with
        /// result Success completes FirstFight case 7.
        /// </summary>
        private void Common_LevelCompleted(LevelResults levelResult, EpisodeTypes episodeType, int levelId, int starCount, int earnedReward, int remainingHealth, float duration, bool isCivilianSmashed)
        {
            if ((_forcedLevelId > 0 && _forcedLevelId != levelId) ||
                (_forcedLevelResult > 0 && _forcedLevelResult != levelResult))
                return;

            LevelController.LevelCompleted -= Common_LevelCompleted;

            ProceedToNextStep();
        }

        #endregion

        #region WaveManager Events

        /// <summary>
        /// With the wave id forced to 1, only the first wave's start advances.
        /// </summary>
        private void Common_WaveStarted(int waveId)
        {
            if (_forcedWaveId > 0 && _forcedWaveId != waveId)
                return;

            WaveManager.WaveStarted -= Common_WaveStarted;

            ProceedToNextStep();
        }

        #endregion

        #region Tutorial Specific Event Handlers

        private void FireTutorialPopupOperationsStarted()
        {
            if (TutorialPopupOperationsStarted != null)
                TutorialPopupOperationsStarted();
        }

        private void FireTutorialPopupOperationsCompleted()
        {
            if (TutorialPopupOperationsCompleted != null)
                TutorialPopupOperationsCompleted();
        }

        #endregion
        #endregion

        #region Tutorial Steps

        #region 5 - Beware The Humans

        /// <summary>
        /// Stage flow: wait for level 8 to start, wait for its popup announcement, show the
        /// BewareTheHumans popup, then wait for the level to actually start and finish the stage.
        /// Players who have already reached level 8 skip straight to the end.
        /// </summary>
        private void TutorialState_BewareTheHumans()
        {
            switch (CurrentTutorialStepPoint)
            {
                case 0:
                    if (_pouSmash.UserData.UserProgress.MaxAchievedLevelId >= 8)
                    {
                        // Point 3 plus the increment in ProceedToNextStep runs case 4, which ends
                        // the stage.
                        CurrentTutorialStepPoint = 3;
                        ProceedToNextStep();
                        break;
                    }
                    _forcedLevelId = 8;
                    _pouSmash.GamePanelView.GameStarting += Common_GameStarting;
                    break;

                // CheckTutorialPopupWillOpen(8) returns true only in this stage, and it fires the
                // event subscribed here.
                case 1:
                    TutorialPopupOperationsStarted += Common_TutorialPopupOperationsStarted;
                    break;

                case 2:
                    SetTransparentBgOpacity(150);
                    ShowTransparentBg();

                    _forcedTutorialPopupType = TutorialPopupTypes.BewareTheHumans;
                    TutorialPopupView.TutorialPopupClosed += Common_TutorialPopupClosed;
                    TutorialPopupView.OpenPopup(TutorialPopupTypes.BewareTheHumans);
                    break;

                case 3:
                    HideTransparentBg();
                    ResetTransparentBgOpacity();

                    _forcedLevelId = 8;
                    LevelController.LevelStarted += Common_LevelStarted;

                    // Setting the pass flag before firing Completed means the upcoming level start
                    // does not trigger the popup again.
                    _forcedPassTutorial = true;
                    FireTutorialPopupOperationsCompleted();
                    break;

                case 4:
                    // -1 so that the proceed call below starts the next stage at case 0.
                    IncreaseTutorialStep(-1);
                    SaveUserTutorialStep();
                    ProceedToNextStep();
                    break;
            }
        }

        private void BewareTheHumans_EnemyInstantiated(BaseEnemyBehaviour baseEnemyBehaviour)
        {
            // Only enemies flagged IsActuallyFriend count as the civilian this stage waits for.
            // Others are ignored and the subscription stays.
            if (!baseEnemyBehaviour.IsActuallyFriend)
                return;

            WaveManager.EnemyInstantiated -= BewareTheHumans_EnemyInstantiated;

            _civilianBehaviour = baseEnemyBehaviour;

            ProceedToNextStep();
        }

        #endregion

        #region 8 - Boss Fight

        /// <summary>
        /// Stage flow on level 10: wait for the boss, then its enrage, then point at it until an
        /// interrupt or attack happens, then wait for the level to end. A failure before the boss
        /// acts re-arms the stage on the next start of level 10.
        /// </summary>
        private void TutorialState_BossFight()
        {
            switch (CurrentTutorialStepPoint)
            {
                case 0:
                    // Reaching level 10 means the fight was already seen. Point 3 plus the
                    // increment runs case 4 and ends the stage.
                    if (_pouSmash.UserData.UserProgress.MaxAchievedLevelId >= 10)
                    {
                        CurrentTutorialStepPoint = 3;
                        ProceedToNextStep();
                        break;
                    }

                    _forcedLevelId = 10;
                    _forcedLevelResult = LevelResults.Failure;
                    // Only a failure counts at this point. BossFight_LevelCompleted then decides,
                    // on the next start of level 10, whether to resume or restart.
                    LevelController.LevelCompleted += BossFight_LevelCompleted;

                    // Unity's bool conversion is false for null and destroyed objects, so a boss
                    // kept from UnlockSkill is reused only while it still exists.
                    if (_bossFightBossBehaviour)
                        ProceedToNextStep();
                    else
                        WaveManager.BossInstantiated += BossFight_BossInstantiated;

                    break;

                case 1:
                    _bossFightBossAttacked = false;
                    _bossFightBossBehaviour.EnrageStarted += BossFight_EnrageStarted;

                    break;

                case 2:
                    // Arrow to the boss from the right. The offset is scaled by aspect ratio, e.g.
                    // 2.25 × AspectRatio units to the right.
                    TutorialMarkersView.PointOutToObject(_bossFightBossBehaviour.transform,
                        View_Tutorial_Markers.MarkerType.Arrow, View_Tutorial_Markers.MarkerPosition.RightToLeft,
                        Vector2.right * (PousmashUtil.AspectRatio * 2.25f), 0.5f, 1.2f);
                    // Either the interrupt finishing or an AniBossBehaviour attack advances to
                    // case 3. Each of the two handlers removes both subscriptions, so only the
                    // first one proceeds.
                    _bossFightBossBehaviour.InterruptCompleted += BossFight_InterruptCompleted;

                    AniBossBehaviour.AttackStarted += BossFight_OnAniAttackStarted;

                    break;

                case 3:
                    DisableTutorialObjects();

                    // Same level, but the result filter is cleared so that success and failure
                    // both reach BossFight_LevelCompleted.
                    _forcedLevelId = 10;
                    _forcedLevelResult = LevelResults.Empty;
                    LevelController.LevelCompleted += BossFight_LevelCompleted;

                    break;

                case 4:
                    IncreaseTutorialStep(-1);
                    SaveUserTutorialStep();
                    ProceedToNextStep();
                    break;
            }
        }

        private void BossFight_BossInstantiated(StandardBossBehaviour baseBossBehaviour)
        {
            // Stores the spawned boss for cases 1 and 2, which subscribe to its instance events.
            WaveManager.BossInstantiated -= BossFight_BossInstantiated;

            _bossFightBossBehaviour = baseBossBehaviour;

            ProceedToNextStep();
        }

        private void BossFight_EnrageStarted()
        {
            _bossFightBossBehaviour.EnrageStarted -= BossFight_EnrageStarted;
            // Marks the boss as having attacked, so that a later failed run finishes the stage
            // instead of restarting it.
            _bossFightBossAttacked = true;

            ProceedToNextStep();
        }

        private void BossFight_InterruptCompleted()
        {
            _bossFightBossBehaviour.InterruptCompleted -= BossFight_InterruptCompleted;

            AniBossBehaviour.AttackStarted -= BossFight_OnAniAttackStarted;

            LevelController.LevelCompleted -= BossFight_LevelCompleted;

            ProceedToNextStep();
        }

        private void BossFight_OnAniAttackStarted()
        {
            // Also counts as the boss having attacked. It removes the interrupt path so only one
            // advance happens.
            _bossFightBossBehaviour.InterruptCompleted -= BossFight_InterruptCompleted;

            AniBossBehaviour.AttackStarted -= BossFight_OnAniAttackStarted;

            LevelController.LevelCompleted -= BossFight_LevelCompleted;

            _bossFightBossAttacked = true;

            ProceedToNextStep();
        }

        private void BossFight_LevelCompleted(LevelResults levelResult, EpisodeTypes episodeType, int levelId, int starCount, int earnedReward, int remainingHealth, float duration, bool isCivilianSmashed)
        {
            // Filters on the level and, in case 0, on Failure. In case 3 the result filter is
            // Empty and any result passes.
            if ((_forcedLevelId > 0 && _forcedLevelId != levelId) ||
                (_forcedLevelResult > 0 && _forcedLevelResult != levelResult))
                return;

            // Detaches from the boss instance only while it still exists, since it may already
            // have been destroyed by the time the level ends.
            if(_bossFightBossBehaviour)
            {
                _bossFightBossBehaviour.InterruptCompleted -= BossFight_InterruptCompleted;
                _bossFightBossBehaviour.EnrageStarted -= BossFight_EnrageStarted;
            }

            WaveManager.BossInstantiated -= BossFight_BossInstantiated;

            AniBossBehaviour.AttackStarted -= BossFight_OnAniAttackStarted;

            LevelController.LevelCompleted -= BossFight_LevelCompleted;

            // A win advances the step. From case 3 that is case 4, which ends the stage.
            if (levelResult == LevelResults.Success)
            {
                ProceedToNextStep();
                return;
            }

            // After a loss, the stage waits for level 10 to start again before deciding how to
            // continue.
            DisableTutorialObjects();

            _forcedLevelId = 10;
            _pouSmash.GamePanelView.GameStarting += BossFight_GameStarting;
        }

        private void BossFight_GameStarting(EpisodeTypes episodeType, int levelId)
        {
            if (_forcedLevelId > 0 && _forcedLevelId != levelId)
                return;

            _pouSmash.GamePanelView.GameStarting -= BossFight_GameStarting;

            // Boss had attacked: point 3 plus the increment runs case 4 and ends the stage. Boss
            // had not attacked: the boss reference is cleared and point -1 plus the increment
            // reruns case 0, which waits for a new boss.
            if (_bossFightBossAttacked)
                CurrentTutorialStepPoint = 3;
            else
            {
                _bossFightBossBehaviour = null;
                CurrentTutorialStepPoint = -1;
            }

            ProceedToNextStep();
        }

        #endregion

        #region 1 - First Fight
        
        /// <summary>
        /// Stage flow: Smash button, then campaign button, then the first level pin, then the
        /// SmashEnemy popup. Next it points at the first spawned enemy until its death, then waits
        /// for a win on level 1. The dim overlay stays active but invisible from case 2 until case
        /// 3 raises it back to 150.
        /// </summary>
        private void TutorialState_FirstFight()
        {
            switch (CurrentTutorialStepPoint)
            {
                case 0:
                    ShowTransparentBg();

                    var transformSmashButton = FindAndReturnAppropriateTransform(_mainMenuSmashButton);
                    // The smash button draws and receives clicks above the overlay, while
                    // everything else stays blocked.
                    EnableOverrideLayerSorting(transformSmashButton.gameObject, 150, true);
                    TutorialMarkersView.PointOutToObject(transformSmashButton, 
                        View_Tutorial_Markers.MarkerType.Arrow, View_Tutorial_Markers.MarkerPosition.TopToBottom, 
                        Vector2.up * (PousmashUtil.AspectRatio * 3.25f), 0.5f, 1.1f);
                    
                    // Opening the game type selection popup clears the highlights, and its Opened
                    // event advances to case 1.
                    _forcedContentType = ContentType.GameTypeSelectionPopup;
                    Nav.Popup.Opening += Common_PopupOpening;
                    Nav.Popup.Opened += Common_PopupOpened;

                    break;
                case 1:
                    var transformCampaignButton = FindAndReturnAppropriateTransform(_mapStoryModeButton);
                    EnableOverrideLayerSorting(transformCampaignButton.gameObject, 150, true);
                    TutorialMarkersView.PointOutToObject(transformCampaignButton, 
                        View_Tutorial_Markers.MarkerType.Arrow, View_Tutorial_Markers.MarkerPosition.TopToBottom, 
                        Vector2.up * (PousmashUtil.AspectRatio * 3f), 0.5f, 1.1f);

                    // Advances when the episode screen finishes loading.
                    _pouSmash.MapPanelView.EpisodeScreenLoaded += Common_EpisodeScreenLoaded;

                    break;
                case 2:
                    // Zero opacity keeps the overlay in place but invisible while the map is
                    // shown.
                    SetTransparentBgOpacity(0);
                    DisableTutorialObjects();
                    // Only the campaign button's canvas is removed. Any earlier entries stay in
                    // the list.
                    DisableLatestOverrideLayerSorting();

                    // The half-second delay runs before the pin is looked up and highlighted, and
                    // map scrolling is disabled so the pin stays under the arrow.
                    MELRETRACoroutineController.DoAfterGivenTime(0.5f, delegate
                    {
                        _pouSmash.EpisodeController.SetMapScrollStatus(false);
                        var transformFirstPin = FindAndReturnAppropriateTransform(_mapFirstPin);
                        EnableOverrideLayerSorting(transformFirstPin.gameObject, 150, true);
                        TutorialMarkersView.PointOutToObject(transformFirstPin,
                            View_Tutorial_Markers.MarkerType.Arrow, View_Tutorial_Markers.MarkerPosition.TopToBottom,
                            Vector2.right * 0.05f + Vector2.up * (PousmashUtil.AspectRatio * 1.5f), 0.5f, 1.1f);

                        // The panel opening for level selection only clears highlights. The actual
                        // advance comes from the popup announcement that
                        // CheckTutorialPopupWillOpen(1) fires.
                        _forcedContentType = ContentType.LevelSelectionPopup;
                        Nav.Panel.Opening += Common_PanelOpening;

                        TutorialPopupOperationsStarted += Common_TutorialPopupOperationsStarted;
                    });

                    break;
                case 3:
                    // Scrolling was disabled in case 2, and this restores it.
                    _pouSmash.EpisodeController.SetMapScrollStatus(true);
                    SetTransparentBgOpacity(150);

                    _forcedTutorialPopupType = TutorialPopupTypes.SmashEnemy;
                    TutorialPopupView.TutorialPopupClosed += Common_TutorialPopupClosed;
                    TutorialPopupView.OpenPopup(TutorialPopupTypes.SmashEnemy);

                    break;

                case 4:
                    HideTransparentBg();
                    ResetTransparentBgOpacity();

                    // Advances when wave 1 starts, which leads to case 5 subscribing to the first
                    // enemy spawn.
                    _forcedWaveId = 1;
                    WaveManager.WaveStarted += Common_WaveStarted;

                    _forcedPassTutorial = true;
                    FireTutorialPopupOperationsCompleted();

                    break;

                case 5:
                    WaveManager.EnemyInstantiated += FirstFight_EnemyInstantiated;
                    break;
                case 6:
                    // Parenting the marker to the enemy makes the arrow follow it. Case 7 returns
                    // the marker to the markers view before the enemy object goes away.
                    TutorialMarkersView.ImageMarker.transform.SetParent(_smashableEnemyBehaviour.transform);
                    TutorialMarkersView.PointOutToObject(_smashableEnemyBehaviour.transform,
                           View_Tutorial_Markers.MarkerType.Arrow, View_Tutorial_Markers.MarkerPosition.RightToLeft,
                           Vector2.right * (PousmashUtil.AspectRatio * 1.75f), 0.5f, 1.3f, true);
                    // The first death of any standard enemy advances to case 7.
                    BaseEnemyBehaviour.EnemyDeathStarted += FirstFight_EnemyDeathStarted;
                    break;

                case 7:
                    DisableTutorialObjects();
                    TutorialMarkersView.ImageMarker.transform.SetParent(TutorialMarkersView.transform);

                    _forcedLevelId = 1;
                    // Only a win on level 1 finishes this stage. A loss keeps the subscription
                    // waiting for a later win.
                    _forcedLevelResult = LevelResults.Success;
                    LevelController.LevelCompleted += Common_LevelCompleted;

                    break;

                case 8:
                    IncreaseTutorialStep(-1);
                    SaveUserTutorialStep();
                    ProceedToNextStep();
                    break;
            }
        }

        private void FirstFight_EnemyInstantiated(BaseEnemyBehaviour baseEnemyBehaviour)
        {
            // Takes the first enemy instantiated after subscribing and unsubscribes at once.
            WaveManager.EnemyInstantiated -= FirstFight_EnemyInstantiated;
            _smashableEnemyBehaviour = baseEnemyBehaviour;
            ProceedToNextStep();
        }

        private void FirstFight_EnemyDeathStarted(StandardEnemyBehaviour enemyBehaviour)
        {
            BaseEnemyBehaviour.EnemyDeathStarted -= FirstFight_EnemyDeathStarted;
            ProceedToNextStep();
        }
        
        #endregion

        #region 0 - First Information

        /// <summary>
        /// Shows the opening instruction over an invisible overlay. The instruction view's
        /// ContinueToTutorial event calls ProceedToNextStep, which leads to case 1.
        /// </summary>
        private void TutorialState_FirstInformation()
        {
            switch (CurrentTutorialStepPoint)
            {
                case 0:
                    SetTransparentBgOpacity(0);
                    ShowTransparentBg();

                    TutorialInstructionsView.SetInstructionText(ScriptLocalization.Game_Tutorial_FirstInformation_1, 
                        true, Vector2.right * 25 + Vector2.down * 230,
                        View_Tutorial_Instructions.TutorialGirlTypes.Nervous, View_Tutorial_Instructions.TutorialGirlDirections.LeftBottom);
                    break;

                case 1:
                    // Clears the mask and any lifted element, and restores the default overlay
                    // tint, before handing over to the next stage.
                    HideTransparentBgMask();
                    ResetTransparentBgOpacity();
                    DisableLatestOverrideLayerSorting();

                    IncreaseTutorialStep(-1);
                    SaveUserTutorialStep();
                    ProceedToNextStep();
                    break;
            }
        }

        #endregion

        #region 2 - Learn Spell

        /// <summary>
        /// Stage flow on level 4: wait for the game to start, then the main menu popup. Teach
        /// dragging Bomb to the left slot and Heal to the right slot, point at Play, then show the
        /// Heal and Bomb popups with the game paused. Players past level 4 skip to case 7.
        /// </summary>
        private void TutorialState_LearnSpell()
        {
            switch (CurrentTutorialStepPoint)
            {
                case 0:
                    if (_pouSmash.UserData.UserProgress.MaxAchievedLevelId >= 4)
                    {
                        // Point 6 plus the increment runs case 7, which restores the game state
                        // and ends the stage.
                        CurrentTutorialStepPoint = 6;
                        ProceedToNextStep();
                        break;
                    }

                    _forcedLevelId = 4;
                    _pouSmash.GamePanelView.GameStarting += Common_GameStarting;
                    break;
                case 1:
                    ShowTransparentBg();
                    // Advances once the main menu popup has opened, where the spell slots are.
                    _forcedContentType = ContentType.MainMenuPopup;
                    Nav.Popup.Opening += Common_PopupOpening;
                    Nav.Popup.Opened += Common_PopupOpened;
                    break;

                case 2:
                    _spellSlotItems = FindObjectsOfType<SpellSlotItem>();
                    if (_spellSlotItems == null || _spellSlotItems.Length <= 0)
                    {
                        // No spell slots found: point 3 plus the increment skips both drag lessons
                        // and goes to case 4.
                        CurrentTutorialStepPoint = 3;
                        ProceedToNextStep();
                        break;
                    }

                    // Spell slot container transforms
                    _transformSpellContainerLeft = FindAndReturnAppropriateTransform(_gameSpellContainerLeft);
                    // Both container names must resolve. The results are used without a null check
                    // here and in case 3.
                    _transformSpellContainerRight = FindAndReturnAppropriateTransform(_gameSpellContainerRight);

                    // Deactive spell containers
                    _transformSpellContainerLeft.GetComponent<SpellBaseSlot>().SetSpellUseStatus(false);
                    // Turning spell use off on both containers keeps the player from casting
                    // spells during the drag lessons.
                    _transformSpellContainerRight.GetComponent<SpellBaseSlot>().SetSpellUseStatus(false);

                    // Find Bomb object and enable override layer sorting
                    var transformBombSpell = _spellSlotItems.ToList().Find(ssi => ssi.SpellType == PlayerSpellTypes.Bomb).transform;
                    // The slot list must contain a Bomb item, because Find returns null otherwise
                    // and .transform is read directly.
                    EnableOverrideLayerSorting(transformBombSpell.gameObject, 150, true);

                    // Enable override layer sorting of empty left container
                    _transformSpellContainerLeft.GetComponent<SpellBaseSlot>().RemoveActiveSpell();
                    // Sorting order 125 keeps the empty slot below the spell icon, which uses 150,
                    // so the dragged icon stays on top.
                    EnableOverrideLayerSorting(_transformSpellContainerLeft.gameObject, 125, true);

                    // Show drag marker
                    TutorialMarkersView.DragBetweenPositions(
                        transformBombSpell.position + Vector3.right * (PousmashUtil.AspectRatio * 0.1f) +Vector3.down * (PousmashUtil.AspectRatio * 0.8f), 
                        _transformSpellContainerLeft.position + Vector3.down * (PousmashUtil.AspectRatio * 1.4f));

                    // Only a drop of Bomb advances. Drops of other spell types leave the handlers
                    // subscribed.
                    _forcedSpellType = PlayerSpellTypes.Bomb;
                    SpellSlotItem.DragSpellStarted += SecondFight_DragSpellStarted;
                    SpellSlotItem.DragSpellCompleted += SecondFight_DragSpellCompleted;
                    SpellBaseSlot.DropSpellCompleted += SecondFight_DropSpellCompleted;
                    break;

                case 3:
                    DisableTutorialObjects();
                    // Clears both Bomb lesson canvases before the Heal lesson lifts the Heal icon
                    // and the right slot.
                    DisableAllOverrideLayerSortings();

                    // Find Heal object and enable override layer sorting
                    var transformHealSpell = _spellSlotItems.ToList().Find(ssi => ssi.SpellType == PlayerSpellTypes.Heal).transform;
                    EnableOverrideLayerSorting(transformHealSpell.gameObject, 150, true);

                    // Enable override layer sorting of empty right container
                    _transformSpellContainerRight.GetComponent<SpellBaseSlot>().RemoveActiveSpell();
                    EnableOverrideLayerSorting(_transformSpellContainerRight.gameObject, 125, true);

                    // Show drag marker
                    TutorialMarkersView.DragBetweenPositions(
                        transformHealSpell.position + Vector3.right * (PousmashUtil.AspectRatio * 0.1f) + Vector3.down * (PousmashUtil.AspectRatio * 0.8f),
                        _transformSpellContainerRight.position + Vector3.down * (PousmashUtil.AspectRatio * 1.4f));

                    // The same three drag handlers are added again because
                    // SecondFight_DropSpellCompleted removed them after the Bomb drop.
                    _forcedSpellType = PlayerSpellTypes.Heal;
                    SpellSlotItem.DragSpellStarted += SecondFight_DragSpellStarted;
                    SpellSlotItem.DragSpellCompleted += SecondFight_DragSpellCompleted;
                    SpellBaseSlot.DropSpellCompleted += SecondFight_DropSpellCompleted;
                    break;

                case 4:
                    DisableTutorialObjects();
                    DisableAllOverrideLayerSortings();

                    // Find Play Button and enable override layer sorting
                    var transformPlayButton = FindAndReturnAppropriateTransform(_gamePlayButton);
                    // Lifts the Play button. Pressing it closes the main menu popup, whose Closing
                    // event clears the highlight.
                    EnableOverrideLayerSorting(transformPlayButton.gameObject, 150, true);
                    TutorialMarkersView.PointOutToObject(transformPlayButton, 
                        View_Tutorial_Markers.MarkerType.Arrow, View_Tutorial_Markers.MarkerPosition.TopToBottom, 
                        Vector2.up * (PousmashUtil.AspectRatio * 3.2f), 0.5f, 1.1f);
                    
                    _forcedContentType = ContentType.MainMenuPopup;
                    Nav.Popup.Closing += Common_PopupClosing;

                    _forcedLevelId = 4;
                    // Advances when level 4 actually starts.
                    LevelController.LevelStarted += Common_LevelStarted;

                    break;

                case 5:
                    // Switches smash status on, pauses the game and hides its pause button so the
                    // spell popups are read while play is halted. Case 7 reverses all three.
                    SmashController.Instance.SetSmashStatus(true);
                    _pouSmash.GamePanelView.SetPauseStatus(true);
                    _pouSmash.CommonUiController.PauseButton.gameObject.SetActive(false);
                    SetTransparentBgOpacity(150);

                    // Closing the Heal popup leads to case 6, and closing the Bomb popup leads to
                    // case 7.
                    _forcedTutorialPopupType = TutorialPopupTypes.LearnSpellHeal;
                    TutorialPopupView.TutorialPopupClosed += Common_TutorialPopupClosed;
                    TutorialPopupView.OpenPopup(TutorialPopupTypes.LearnSpellHeal);

                    break;

                case 6:
                    _forcedTutorialPopupType = TutorialPopupTypes.LearnSpellBomb;
                    TutorialPopupView.TutorialPopupClosed += Common_TutorialPopupClosed;
                    TutorialPopupView.OpenPopup(TutorialPopupTypes.LearnSpellBomb);

                    break;

                case 7:
                    HideTransparentBg();
                    ResetTransparentBgOpacity();

                    SmashController.Instance.SetSmashStatus(false);
                    _pouSmash.GamePanelView.SetPauseStatus(false);
                    _pouSmash.CommonUiController.PauseButton.gameObject.SetActive(true);

                    // -1 so that the proceed call below starts the next stage at case 0.
                    IncreaseTutorialStep(-1);
                    SaveUserTutorialStep();
                    ProceedToNextStep();
                    break;
            }
        }

        private void SecondFight_DragSpellStarted(PlayerSpellTypes playerSpellType)
        {
            // Pausing and resuming the drag hint while the player drags keeps the animation from
            // running under the player's finger.
            TutorialMarkersView.PauseDrag();
        }

        private void SecondFight_DragSpellCompleted(PlayerSpellTypes playerSpellType)
        {
            TutorialMarkersView.ResumeDrag();
        }

        private void SecondFight_DropSpellCompleted(bool isSuccessful, PlayerSpellTypes playerSpellType)
        {
            // Checks only the spell type, so a drop with isSuccessful false still advances as long
            // as the type matches.
            if (_forcedSpellType > 0 && _forcedSpellType != playerSpellType)
                return;

            SpellSlotItem.DragSpellStarted -= SecondFight_DragSpellStarted;
            SpellSlotItem.DragSpellCompleted -= SecondFight_DragSpellCompleted;
            SpellBaseSlot.DropSpellCompleted -= SecondFight_DropSpellCompleted;

            ProceedToNextStep();
        }

        private void SecondFight_GetDamaged(double damageAmount)
        {
            // The first damage received advances one point, after which the subscription is
            // removed.
            BaseHeroBehaviour.GetDamaged -= SecondFight_GetDamaged;

            ProceedToNextStep();
        }

        private void SecondFight_SpellIsUsedEvent(bool isSuccessful, PlayerSpellTypes spellType, int currentLevel, int currentLevelId)
        {
            // Filters on spell type and advances once on the first matching use.
            if (_forcedSpellType > 0 && _forcedSpellType != spellType)
                return;

            SpellItem.SpellIsUsedEvent -= SecondFight_SpellIsUsedEvent;

            ProceedToNextStep();
        }

        #endregion

        #region 6 - Purchase Shield

        /// <summary>
        /// Stage flow: wait for a win on level 8, then any game start, then the not-enough-money
        /// popup. Point at the Luxury shield until it is bought. A player who already owns a shield
        /// skips the purchase.
        /// </summary>
        private void TutorialState_PurchaseShield()
        {
            switch (CurrentTutorialStepPoint)
            {
                // Load particular level
                case 0:
                    // Reaching level 8 skips the wait: the increment runs case 1.
                    if (_pouSmash.UserData.UserProgress.MaxAchievedLevelId >= 8)
                    {
                        ProceedToNextStep();
                        break;
                    }

                    _forcedLevelId = 8;
                    _forcedLevelResult = LevelResults.Success;

                    LevelController.LevelCompleted += Common_LevelCompleted;
                    break;

                case 1:
                    // -1 clears the level filter, so the next game start of any level advances.
                    _forcedLevelId = -1;
                    _pouSmash.GamePanelView.GameStarting += Common_GameStarting;
                    break;


                // Check if is shield already purchased!
                case 2:
                    if (_pouSmash.UserData.DoesUserHaveShield())
                    {
                        // Owning a shield jumps from 2 to 3, and the proceed call then runs case
                        // 4, which ends the stage.
                        CurrentTutorialStepPoint++;
                        ProceedToNextStep();
                        break;
                    }

                    _forcedContentType = ContentType.NoMoneyPopup;
                    // The Opened event of the no-money popup advances to case 3, where the shield
                    // items are visible.
                    Nav.Popup.Opened += Common_PopupOpened;

                    break;

                case 3:
                    _purchaseShieldItemViews = FindObjectsOfType<ShieldItemView>();
                    if (_purchaseShieldItemViews == null || _purchaseShieldItemViews.Length <= 0)
                    {
                        // With no shield views on screen, the stage finishes through case 4
                        // without a purchase.
                        ProceedToNextStep();
                        break;
                    }

                    ShowTransparentBg();
                    TutorialInstructionsView.SetInstructionText(ScriptLocalization.Game_Tutorial_PurchaseShield_1, 
                        false, Vector2.left * 215 + Vector2.down * 355,
                        View_Tutorial_Instructions.TutorialGirlTypes.Happy, View_Tutorial_Instructions.TutorialGirlDirections.RightTop);

                    // Find Purchase Shield Button
                    var spv = _purchaseShieldItemViews.ToList().Find(siv => siv.ShieldType == (int) ShieldTypes.Luxury);
                    // A shield view with the Luxury type must exist, because the result of Find is
                    // used without a null check.
                    EnableOverrideLayerSorting(spv.gameObject, 150, true);

                    var transformPurchaseText = spv.BuyText.transform;
                    // The buy text gets its own canvas so it is drawn above the overlay too. An
                    // element nested under a lifted parent is not raised with it.
                    EnableOverrideLayerSorting(transformPurchaseText.gameObject, 150, true);

                    TutorialMarkersView.PointOutToObject(spv.transform,
                        View_Tutorial_Markers.MarkerType.Arrow, View_Tutorial_Markers.MarkerPosition.TopToBottom,
                        Vector2.up * (PousmashUtil.AspectRatio * 3f), 0.5f, 1.1f);

                    ShieldItemView.PurchaseShieldStarted += PurchaseShield_PurchaseShieldStarted;
                    ShieldItemView.PurchaseShieldCompleted += PurchaseShield_PurchaseShieldCompleted;
                    break;

                case 4:
                    HideTransparentBg();

                    IncreaseTutorialStep(-1);
                    SaveUserTutorialStep();
                    ProceedToNextStep();
                    break;
            }
        }

        private void PurchaseShield_PurchaseShieldStarted(int shieldType)
        {
            ShieldItemView.PurchaseShieldStarted -= PurchaseShield_PurchaseShieldStarted;

            // Removes the arrow and both lifted elements once a purchase begins. The overlay stays
            // until case 4.
            DisableTutorialObjects();
            DisableAllOverrideLayerSortings();
        }

        private void PurchaseShield_PurchaseShieldCompleted(bool isSuccessful, int shieldType)
        {
            ShieldItemView.PurchaseShieldCompleted -= PurchaseShield_PurchaseShieldCompleted;

            // A failed purchase steps back from 3 to 2, and the proceed call then reruns case 3,
            // which highlights the shield again.
            if (!isSuccessful)
                CurrentTutorialStepPoint--;

            ProceedToNextStep();
        }

        #endregion

        #region 7 - Unlock Skill

        /// <summary>
        /// Stage flow on level 10: wait for the game start and popup announcement, show the
        /// UnlockSkill popup, wait for wave 1, then point at the skill slot. The stage ends on the
        /// first of three events: a skill use, the boss spawning, or a lost level.
        /// </summary>
        private void TutorialState_UnlockSkill()
        {
            switch (CurrentTutorialStepPoint)
            {
                case 0:
                    if (_pouSmash.UserData.UserProgress.MaxAchievedLevelId >= 10)
                    {
                        // Point 4 plus the increment runs case 5, which ends the stage.
                        CurrentTutorialStepPoint = 4;
                        ProceedToNextStep();
                        break;
                    }
                    _forcedLevelId = 10;
                    _pouSmash.GamePanelView.GameStarting += Common_GameStarting;

                    break;
                case 1:
                    TutorialPopupOperationsStarted += Common_TutorialPopupOperationsStarted;
                    break;

                case 2:
                    SetTransparentBgOpacity(150);
                    ShowTransparentBg();

                    _forcedTutorialPopupType = TutorialPopupTypes.UnlockSkill;
                    TutorialPopupView.TutorialPopupClosed += Common_TutorialPopupClosed;
                    TutorialPopupView.OpenPopup(TutorialPopupTypes.UnlockSkill);
                    break;

                case 3:
                    HideTransparentBg();
                    ResetTransparentBgOpacity();

                    // The advance to case 4 happens when wave 1 starts, after the level has begun.
                    _forcedWaveId = 1;
                    WaveManager.WaveStarted += Common_WaveStarted;

                    _forcedPassTutorial = true;
                    FireTutorialPopupOperationsCompleted();
                    break;
                
                case 4:
                    // The first run waits 2 seconds before pointing at the skill. Later runs use a
                    // 0 delay because the flag was set to true on the first run.
                    MELRETRACoroutineController.DoAfterGivenTime(_isAlreadyWaitedSkillUse ? 0 : 2, delegate {
                        _isAlreadyWaitedSkillUse = true;
                        var transformSkillSlot = FindAndReturnAppropriateTransform(_gameSkillSlot);
                        // Switches the skill button on before pointing at it.
                        transformSkillSlot.GetComponent<SkillSlot>().SetSkillButtonStatus(true);
                        TutorialMarkersView.PointOutToObject(transformSkillSlot,
                            View_Tutorial_Markers.MarkerType.Arrow, View_Tutorial_Markers.MarkerPosition.RightToLeft,
                            Vector2.right * (PousmashUtil.AspectRatio * 2.7f) + Vector2.down * (PousmashUtil.AspectRatio * 0.5f), 0.5f, 1.1f);

                        _forcedLevelId = 10;
                        // Only a failed level 10 ends the stage through this path. Wins are
                        // ignored by UnlockSkill_LevelCompleted.
                        _forcedLevelResult = LevelResults.Failure;

                        // All three handlers remove all three subscriptions, so whichever fires
                        // first advances exactly once.
                        SkillItem.SkillUsedEvent += UnlockSkill_SkillUsedEvent;
                        WaveManager.BossInstantiated += UnlockSkill_BossInstantiated;
                        LevelController.LevelCompleted += UnlockSkill_LevelCompleted;
                    });
                    
                    break;

                case 5:
                    _isAlreadyWaitedSkillUse = false;

                    DisableTutorialObjects();

                    // Makes sure the pause button is visible before the stage hands over.
                    _pouSmash.CommonUiController.PauseButton.gameObject.SetActive(true);

                    IncreaseTutorialStep(-1);
                    SaveUserTutorialStep();
                    ProceedToNextStep();
                    break;
            }
        }

        private void UnlockSkill_SkillUsedEvent(bool isSuccessful, PlayerSkillTypes skillType, int currentLevel, int currentLevelId)
        {
            SkillItem.SkillUsedEvent -= UnlockSkill_SkillUsedEvent;
            WaveManager.BossInstantiated -= UnlockSkill_BossInstantiated;
            LevelController.LevelCompleted -= UnlockSkill_LevelCompleted;
            ProceedToNextStep();
        }

        private void UnlockSkill_BossInstantiated(StandardBossBehaviour baseBossBehaviour)
        {
            SkillItem.SkillUsedEvent -= UnlockSkill_SkillUsedEvent;
            WaveManager.BossInstantiated -= UnlockSkill_BossInstantiated;
            LevelController.LevelCompleted -= UnlockSkill_LevelCompleted;

            // Keeps the spawned boss so that BossFight case 0 can use it without waiting for
            // another spawn.
            _bossFightBossBehaviour = baseBossBehaviour;

            ProceedToNextStep();
        }

        private void UnlockSkill_LevelCompleted(LevelResults levelResult, EpisodeTypes episodeType, int levelId, int starCount,
            int earnedReward, int remainingHealth, float duration, bool isCivilianSmashed)
        {
            // Ignores a level result unless both the level id and the Failure result match.
            if ((_forcedLevelId > 0 && _forcedLevelId != levelId) || 
                (_forcedLevelResult > 0 && _forcedLevelResult != levelResult))
                return;

            SkillItem.SkillUsedEvent -= UnlockSkill_SkillUsedEvent;
            WaveManager.BossInstantiated -= UnlockSkill_BossInstantiated;
            LevelController.LevelCompleted -= UnlockSkill_LevelCompleted;

            ProceedToNextStep();
        }

        #endregion

        #region 4 - Unlock Spell

        /// <summary>
        /// Stage flow: wait for level 7 to start, then for the main menu popup to close. Players
        /// past level 7 finish the stage at once.
        /// </summary>
        private void TutorialState_UnlockSpell()
        {
            switch (CurrentTutorialStepPoint)
            {
                case 0:
                    if (_pouSmash.UserData.UserProgress.MaxAchievedLevelId >= 7)
                    {
                        // Moves from 0 to 1, and the increment in ProceedToNextStep then runs case
                        // 2, which ends the stage.
                        CurrentTutorialStepPoint++;
                        ProceedToNextStep();
                        break;
                    }

                    _forcedLevelId = 7;
                    _pouSmash.GamePanelView.GameStarting += Common_GameStarting;
                    break;
                case 1:
                    _forcedContentType = ContentType.MainMenuPopup;
                    // Closing the main menu popup, which happens on leaving it for the game,
                    // advances.
                    Nav.Popup.Closed += Common_PopupClosed;
                    break;

                case 2:
                    IncreaseTutorialStep(-1);
                    SaveUserTutorialStep();
                    ProceedToNextStep();
                    break;
            }
        }

        #endregion

        #region 9 - Unlock Survival

        /// <summary>
        /// Stage flow: wait for the game type selection popup to open, then for its
        /// survival-unlocked notice to close. Point at the survival button until level selection
        /// opens. Players at level 11 or above go straight to the end.
        /// </summary>
        private void TutorialState_UnlockSurvival()
        {
            switch (CurrentTutorialStepPoint)
            {
                // Check level progress
                case 0:
                    if (_pouSmash.UserData.UserProgress.MaxAchievedLevelId >= 11)
                    {
                        // Point 2 plus the increment runs case 3, which ends the stage.
                        CurrentTutorialStepPoint = 2;
                        ProceedToNextStep();
                        break;
                    }

                    _forcedContentType = ContentType.GameTypeSelectionPopup;
                    Nav.Popup.Opening += Common_PopupOpening;
                    Nav.Popup.Opened += Common_PopupOpened;
                    break;

                // Open Game Type selection
                case 1:
                    // Advances once the survival-unlocked popup is closed.
                    GameTypeSelectionPopupView.SurvivalModeUnlockedPopupClosed += UnlockSurvival_SurvivalModeUnlockedPopupClosed;
                    break;

                // Indicate Survival Unlocked
                case 2:
                    ShowTransparentBg();
                    var transformCampaignButton = FindAndReturnAppropriateTransform(_mapSurvivalButton);
                    EnableOverrideLayerSorting(transformCampaignButton.gameObject, 150, true);
                    TutorialMarkersView.PointOutToObject(transformCampaignButton,
                        View_Tutorial_Markers.MarkerType.Arrow, View_Tutorial_Markers.MarkerPosition.TopToBottom,
                            Vector2.up * (PousmashUtil.AspectRatio * 2.25f), 0.5f, 1.1f);

                    // Opening the level selection panel clears the highlight, and its Opened event
                    // advances to case 3.
                    _forcedContentType = ContentType.LevelSelectionPopup;
                    Nav.Panel.Opening += Common_PanelOpening;
                    Nav.Panel.Opened += Common_PanelOpened;
                    break;

                case 3:
                    HideTransparentBg();

                    IncreaseTutorialStep(-1);
                    SaveUserTutorialStep();
                    ProceedToNextStep();
                    break;
            }
        }

        private void UnlockSurvival_SurvivalModeUnlockedPopupClosed()
        {
            GameTypeSelectionPopupView.SurvivalModeUnlockedPopupClosed -= UnlockSurvival_SurvivalModeUnlockedPopupClosed;
            ProceedToNextStep();
        }
        #endregion

        #region 10 - Upgrade Home Base

        /// <summary>
        /// Final stage: wait for a win on level 15, show an instruction unless the home base is
        /// already level 2 or higher, then mark the tutorial completed. Players at level 15 or
        /// above skip the wait.
        /// </summary>
        private void TutorialState_UpgradeHomeBase()
        {
            switch (CurrentTutorialStepPoint)
            {
                // Wait for particular level to reach
                case 0:
                    if (_pouSmash.UserData.UserProgress.MaxAchievedLevelId >= 15)
                    {
                        // Moves from 0 to 1, and the proceed call then runs case 2, so the
                        // instruction is skipped and the tutorial completes at once.
                        CurrentTutorialStepPoint++;
                        ProceedToNextStep();
                        break;
                    }

                    _forcedLevelId = 15;
                    _forcedLevelResult = LevelResults.Success;
                    LevelController.LevelCompleted += Common_LevelCompleted;

                    break;

                // Wait for home base level
                case 1:
                    if (_pouSmash.UserData.UserHomeBase.level >= 2)
                    {
                        ProceedToNextStep();
                        break;
                    }

                    ShowTransparentBg();

                    // The instruction view's continue action calls ProceedToNextStep, which leads
                    // to case 2.
                    TutorialInstructionsView.SetInstructionText(ScriptLocalization.Game_Tutorial_UpgradeHomeBase_1,
                        true, Vector2.down * 230,
                        View_Tutorial_Instructions.TutorialGirlTypes.Happy, View_Tutorial_Instructions.TutorialGirlDirections.LeftBottom);
                    break;

                // Only one step from here
                case 2:
                    DisableTutorialObjects();
                    // Sets the terminal step directly instead of through IncreaseTutorialStep.
                    // SetTutorialState has no case for it, so nothing further runs.
                    CurrentTutorialStep = TutorialSteps.TutorialCompleted;
                    SaveUserTutorialStep();
                    ResetAllVariables();
                    // Deactivating this object runs OnDisable, which removes every remaining
                    // subscription.
                    HideTutorial();
                    break;
            }
        }
        #endregion

        #region 3 - Upgrade Spell

        /// <summary>
        /// Stage flow: wait for a win on level 6, then the victory popup. Guide the player back to
        /// the map, then to Upgrade, Spells and the Heal upgrade button. The stage ends after the
        /// not-enough-gold popup closes. CheckBombSpellRequirements lets progress already made skip
        /// parts of this.
        /// </summary>
        private void TutorialState_UpgradeSpell()
        {
            switch (CurrentTutorialStepPoint)
            {
                case 0:
                    // A false result means the check has already advanced the step, so this run
                    // does nothing further.
                    if (!CheckBombSpellRequirements())
                        break;

                    _forcedLevelId = 6;
                    _forcedLevelResult = LevelResults.Success;

                    // A win on level 6 advances to case 1.
                    LevelController.LevelCompleted += Common_LevelCompleted;

                    break;

                case 1:
                    if (!CheckBombSpellRequirements())
                        break;

                    // Advances once the victory popup has opened.
                    _forcedContentType = ContentType.VictoryPopup;
                    Nav.Popup.Opening += Common_PopupOpening;
                    Nav.Popup.Opened += Common_PopupOpened;
                    break;

                case 2:
                    // If the map is already showing, the proceed call runs case 3, which sees the
                    // map and forwards to case 4.
                    if (Nav.Panel.ActiveView != null && Nav.Panel.ActiveView.ContentType == ContentType.MapPanel)
                    {
                        ProceedToNextStep();
                        break;
                    }

                    // Disable world map button for that period
                    var victoryButtonReturnToMap = ((VictoryPopupView) Nav.Popup.Definitions[ContentType.VictoryPopup])
                        .ButtonReturnToWorld.transform;
                    // The return button is hidden for 2 seconds, then shown, and one second later
                    // it is lifted and pointed at, so the arrow appears after the popup has
                    // settled.
                    victoryButtonReturnToMap.gameObject.SetActive(false);

                    MELRETRACoroutineController.DoAfterGivenTime(2, delegate
                    {
                        victoryButtonReturnToMap.gameObject.SetActive(true);
                        MELRETRACoroutineController.DoAfterGivenTime(1, delegate
                        {
                            EnableOverrideLayerSorting(victoryButtonReturnToMap.gameObject, 150, true);
                            TutorialMarkersView.PointOutToObject(victoryButtonReturnToMap,
                                View_Tutorial_Markers.MarkerType.Arrow, View_Tutorial_Markers.MarkerPosition.BottomToTop,
                                Vector2.right * (PousmashUtil.AspectRatio * 0.35f) + Vector2.down * 1.25f, 0.5f, 1.1f);

                            // Opening the map panel clears the highlight, and its Opened event
                            // advances to case 3.
                            _forcedContentType = ContentType.MapPanel;
                            Nav.Panel.Opening += Common_PanelOpening;
                            Nav.Panel.Opened += Common_PanelOpened;
                        });
                    });
                    break;

                case 3:
                    // Each map check forwards when the map is already active. Otherwise it waits
                    // for the map panel's Opened event.
                    if (Nav.Panel.ActiveView != null && Nav.Panel.ActiveView.ContentType == ContentType.MapPanel)
                    {
                        ProceedToNextStep();
                        break;
                    }

                    _forcedContentType = ContentType.MapPanel;
                    Nav.Panel.Opened += Common_PanelOpened;
                    break;

                case 4:
                    // With level 6 already reached, the check forwards to case 5. Otherwise it
                    // waits for a win on level 6.
                    if (!CheckBombSpellRequirements())
                        break;

                    _forcedLevelId = 6;
                    _forcedLevelResult = LevelResults.Success;

                    LevelController.LevelCompleted += Common_LevelCompleted;
                    break;

                case 5:
                    if(Nav.Panel.ActiveView != null && Nav.Panel.ActiveView.ContentType == ContentType.MapPanel)
                    {
                        ProceedToNextStep();
                        break;
                    }

                    _forcedContentType = ContentType.MapPanel;
                    Nav.Panel.Opened += Common_PanelOpened;
                    break;

                case 6:
                    // Shows an instruction over the dim overlay and lifts the main menu's Upgrade
                    // button.
                    ShowTransparentBg();

                    TutorialInstructionsView.SetInstructionText(ScriptLocalization.Game_Tutorial_UpgradeSpell_1,
                        false, Vector2.left * 50 + Vector2.down * 85,
                        View_Tutorial_Instructions.TutorialGirlTypes.Happy, View_Tutorial_Instructions.TutorialGirlDirections.BottomRight);

                    var transformUpgradeButton = FindAndReturnAppropriateTransform(_mainMenuUpgradeButton);
                    EnableOverrideLayerSorting(transformUpgradeButton.gameObject, 150, true);
                    TutorialMarkersView.PointOutToObject(transformUpgradeButton,
                        View_Tutorial_Markers.MarkerType.Arrow, View_Tutorial_Markers.MarkerPosition.TopToBottom,
                        Vector2.up * (PousmashUtil.AspectRatio * 3.5f), 0.5f, 1.1f);

                    // Advances once the upgrade screen popup has opened.
                    _forcedContentType = ContentType.UpgradeScreen;
                    Nav.Popup.Opening += Common_PopupOpening;
                    Nav.Popup.Opened += Common_PopupOpened;

                    break;

                case 7:
                    var transformSpellsButton = FindAndReturnAppropriateTransform(_upgradeSpellsButton);
                    EnableOverrideLayerSorting(transformSpellsButton.gameObject, 150, true);
                    TutorialMarkersView.PointOutToObject(transformSpellsButton,
                        View_Tutorial_Markers.MarkerType.Arrow, View_Tutorial_Markers.MarkerPosition.LeftToRight,
                        Vector2.left * (PousmashUtil.AspectRatio * 3.6f), 0.5f, 1.1f);

                    // Advances once the spell screen popup has opened.
                    _forcedContentType = ContentType.SpellScreen;
                    Nav.Popup.Opening += Common_PopupOpening;
                    Nav.Popup.Opened += Common_PopupOpened;
                    
                    break;

                case 8:
                    // The spell screen is taken from the popup definitions, so it must be
                    // registered there under SpellScreen.
                    var spellScreenView = (SpellScreenView)Nav.Popup.Definitions[ContentType.SpellScreen];

                    DisableTutorialObjects();

                    _upgradeSpellItemViews = FindObjectsOfType<SpellItemView>();
                    if (_upgradeSpellItemViews == null || _upgradeSpellItemViews.Length <= 0)
                    {
                        // No spell item views on screen: point 9 plus the increment runs case 10
                        // and ends the stage.
                        CurrentTutorialStepPoint++;
                        ProceedToNextStep();
                        break;
                    }
                    // The list is scrolled to the top, and after 0.2 seconds it is set to 0.18 and
                    // locked. This places the Heal item at a fixed spot for the arrow and
                    // instruction.
                    spellScreenView.ScrollRectSpell.verticalNormalizedPosition = 1;
                    _pouSmash.DoAfterGivenTime(0.2f, delegate
                    {
                        spellScreenView.ScrollRectSpell.verticalNormalizedPosition = 0.18f;
                        spellScreenView.SetScrollRectStatus(false);
                        TutorialInstructionsView.SetInstructionText(ScriptLocalization.Game_Tutorial_UpgradeSpell_2,
                            false, Vector2.right * 20 + Vector2.down * (215/PousmashUtil.AspectRatio),
                            View_Tutorial_Instructions.TutorialGirlTypes.Happy, View_Tutorial_Instructions.TutorialGirlDirections.LeftCenter);

                        // A Heal item must be among the views, because its UpgradeButton is read
                        // without a null check.
                        var spv = _upgradeSpellItemViews.ToList().Find(siv => siv.SpellType == PlayerSpellTypes.Heal);
                        EnableOverrideLayerSorting(spv.UpgradeButton.gameObject, 150, true);

                        TutorialMarkersView.PointOutToObject(spv.UpgradeButton.transform,
                            View_Tutorial_Markers.MarkerType.Arrow, View_Tutorial_Markers.MarkerPosition.TopToBottom,
                            Vector2.up * (PousmashUtil.AspectRatio * 1.5f), 0.5f, 1.1f);

                        // Only Heal upgrades reach the started and completed handlers' logic.
                        // Other spell types are ignored.
                        _forcedSpellType = PlayerSpellTypes.Heal;
                        SpellScreenView.UpgradeSpellStarted += UpgradeSpell_UpgradeSpellStarted;
                        SpellScreenView.UpgradeSpellCompleted += UpgradeSpell_UpgradeSpellCompleted;
                    });

                    break;

                case 9:
                    HideTransparentBg();
                    ((SpellScreenView) Nav.Popup.Definitions[ContentType.SpellScreen]).SetScrollRectStatus(true);

                    _forcedContentType = ContentType.AdPopup_NotEnoughGoldForUpgrade;
                    Nav.Popup.Closing += Common_PopupClosing;
                    Nav.Popup.Closed += Common_PopupClosed;

                    break;

                case 10:
                    // -1 so that the proceed call below starts the next stage at case 0.
                    IncreaseTutorialStep(-1);
                    SaveUserTutorialStep();
                    ProceedToNextStep();
                    break;
            }
        }

        /// <summary>
        /// Checks that are shared by cases 0, 1 and 4, and that move the step forward themselves
        /// when they fail. Heal at level 2 or above means the upgrade is done: point 9 plus the
        /// increment runs case 10. Otherwise, having reached level 6 runs the following case. True
        /// means neither condition held and the caller should wait.
        /// </summary>
        private bool CheckBombSpellRequirements()
        {
            if (_pouSmash.UserData.UserSpells[PlayerSpellTypes.Heal].level >= 2)
            {
                CurrentTutorialStepPoint = 9;
                ProceedToNextStep();
                return false;
            }
            if (_pouSmash.UserData.UserProgress.MaxAchievedLevelId >= 6)
            {
                ProceedToNextStep();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Once a Heal upgrade begins, the arrow and the lifted upgrade button (the newest canvas)
        /// are removed.
        /// </summary>
        private void UpgradeSpell_UpgradeSpellStarted(PlayerSpellTypes spellType, int upgradeLevel)
        {
            if (_forcedSpellType > 0 && _forcedSpellType != spellType)
                return;

            SpellScreenView.UpgradeSpellStarted -= UpgradeSpell_UpgradeSpellStarted;

            DisableTutorialObjects();
            DisableLatestOverrideLayerSorting();
        }
        
        private void UpgradeSpell_UpgradeSpellCompleted(bool isSuccessful, PlayerSpellTypes spellType, int upgradeLevel)
        {
            if (_forcedSpellType > 0 && _forcedSpellType != spellType)
                return;

            SpellScreenView.UpgradeSpellCompleted -= UpgradeSpell_UpgradeSpellCompleted;

            // A failed upgrade steps back from 8 to 7, and the proceed call then reruns case 8,
            // which highlights the Heal upgrade button again.
            if (!isSuccessful)
                CurrentTutorialStepPoint--;

            ProceedToNextStep();
        }
        #endregion

        #endregion
    }
}
