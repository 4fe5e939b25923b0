/*
 * Builds a swipeable gallery of enemy info cards for the episodes the player has reached, capped
 * at three. It changes the background colour and the arrow buttons as the visible card changes.
 * Cards are built only on the first open and reused later. Each episode's enemies are gathered in
 * display order, mapped to their episode number for the chakra icons, instantiated and added to a
 * horizontal scroll snap. That scroll snap's screen change event drives the rest of the view, and
 * the next and previous buttons step it.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Raldadex;
using Assets.Scripts.Common;
using Assets.Scripts.DTOs.Enemy;
using Assets.Scripts.Game.Views;
using Assets.Scripts.Helpers.Utils;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Assets.Scripts.Views.Popups
{
    /// <summary>
    /// Provides characters list and their information
    /// </summary>
    public class CharactersInfoPopupView : PopupView
    {

        #region Inspector Variables

        [Header("Enemy Popup Variables")] public GameObject EnemiesInfoItemPrefab;
        public RectTransform ItemsContainer;
        public ScrollRect CharacterScrollRect;
        public ScrollRect CharacterInfoScrollRect;
        public Image BackgroundImage;
        public Color BossBackgroundColor;
        public Color NormalBackgroundColor;
        public Button PreviousButton;
        public Button NextButton;
        public Text CharacterInfoText;
        public List<Sprite> ChakraIconList;

        #endregion

        /// <summary>
        /// Enemy types in the order their cards were added, so an index here matches the card's
        /// screen index in the scroll snap.
        /// </summary>
        private List<EnemyType> _instantiatedEnemyList = new List<EnemyType>();
        private CharacterInfoItemView _currentCharacterInfoItemView;
        private HorizontalScrollSnap _horizontalScrollSnap;
        /// <summary>
        /// Guards the one-time build; the event subscription and the cards stay in place across
        /// later opens.
        /// </summary>
        private bool _isItemsCreated;

        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);
            if (!_isItemsCreated)
            {
                _isItemsCreated = true;
                _horizontalScrollSnap = CharacterScrollRect.GetComponent<HorizontalScrollSnap>();
                _horizontalScrollSnap.CurrentScreenHasChanged += HorizontalScrollSnapOnCurrentScreenHasChanged;
                _horizontalScrollSnap.enabled = true;
                // The episode reached is capped at 3, so at most episodes 1 to 3 are listed.
                var maxCompletedEpisode = (EpisodeTypes)(byte)Mathf.Min(3, (int)PouSmash.Instance.UserData.UserProgress.MaxAchievedLevelId.GetMaxReachedEpisode());
                var usedEnemies = new List<Enemy>();
                var enemyIdChakras = new Dictionary<int, int>();
                for (int j = 1; j <= (byte)maxCompletedEpisode; j++)
                {
                    var episodeEnemiesIdList = new List<int>();
                    episodeEnemiesIdList.AddRange(PouSmash.Instance.Episodes[(EpisodeTypes)j].episodeEnemies);
                    // Only enemies in this episode's list with a positive display order are kept,
                    // sorted by that order within the episode; episodes are appended from 1
                    // upward.
                    usedEnemies.AddRange(PouSmash.Instance.Enemies.Values
                        .Where(e => episodeEnemiesIdList.Any(ei => ei == e.EnemyId))
                        .Where(e => e.DisplayOrder > 0)
                        .OrderBy(e => e.DisplayOrder).ToList());

                    for (int k = 0; k < PouSmash.Instance.Episodes[(EpisodeTypes)j].episodeEnemies.Count; k++)
                    {
                        // Maps each enemy id to its episode number; Dictionary.Add throws if an id
                        // appears twice across the lists.
                        enemyIdChakras.Add(PouSmash.Instance.Episodes[(EpisodeTypes)j].episodeEnemies[k], j);
                    }
                }

                if (_instantiatedEnemyList != null)
                {
                    _instantiatedEnemyList.Clear();
                }

                foreach (var enemy in usedEnemies)
                {
                    var enemyItemGo = Instantiate(EnemiesInfoItemPrefab);
                    enemyItemGo.transform.localPosition = Vector3.zero;
                    enemyItemGo.transform.localScale = Vector3.one;
                    _horizontalScrollSnap.AddChild(enemyItemGo);
                    enemyItemGo.transform.localScale = Vector3.one;


                    var enemyItemView = enemyItemGo.GetComponent<CharacterInfoItemView>();

                    // Each shown enemy came from an episode list, so its id is present in this
                    // map.
                    var enemyChakraId = enemyIdChakras[enemy.EnemyId];
                    // Icons are found by sprite name: an enemy from episode 2 gets "chakra2" and
                    // "chakra2Disabled"; Find returns null when no sprite has that name.
                    enemyItemView.InitEnemyInfoItem((EnemyType)enemy.EnemyId,
                        ((EnemyType)enemy.EnemyId).ToString() + "Image",
                        ChakraIconList.Find(ico => ico.name == string.Format("chakra{0}", enemyChakraId)),
                        ChakraIconList.Find(ico => ico.name == string.Format("chakra{0}Disabled", enemyChakraId)));
                    _instantiatedEnemyList.Add(enemyItemView.EnemyType);
                }

                // The gallery starts on the first card.
                _horizontalScrollSnap.GoToScreen(0);
            }
        }

        private void HorizontalScrollSnapOnCurrentScreenHasChanged(GameObject screenGameObject)
        {
            CharacterInfoItemView enemyInfoItemView = screenGameObject.GetComponent<CharacterInfoItemView>();

            // Skips screens without a card, and repeated notifications for the card already shown.
            if (enemyInfoItemView == null || (_currentCharacterInfoItemView != null && _currentCharacterInfoItemView.EnemyType == enemyInfoItemView.EnemyType))
            {
                return;
            }

            _currentCharacterInfoItemView = enemyInfoItemView;
            // Build order decides the arrows: with 5 cards, index 0 hides Previous and index 4
            // hides Next.
            var itemIndex = _instantiatedEnemyList.FindIndex((EnemyType type) => type == _currentCharacterInfoItemView.EnemyType);

            // Boss cards fade the background to the boss colour over 0.3 seconds. Other cards fade
            // back only when the colour differs, and each fade sets the final colour again when it
            // completes.
            if (_pouSmash.Enemies[_currentCharacterInfoItemView.EnemyType].IsBoss)
            {
                LeanTween.color(BackgroundImage.GetComponent<RectTransform>(), BossBackgroundColor, 0.3f).setOnComplete(() => BackgroundImage.color = BossBackgroundColor);
            }
            else if (BackgroundImage.color != NormalBackgroundColor)
            {
                LeanTween.color(BackgroundImage.GetComponent<RectTransform>(), NormalBackgroundColor, 0.3f).setOnComplete(() => BackgroundImage.color = NormalBackgroundColor);
            }
            PreviousButton.gameObject.SetActive(itemIndex != 0);
            NextButton.gameObject.SetActive(itemIndex != _horizontalScrollSnap.ScreenCount - 1);
        }

        /// <summary>
        /// Sets the description from the key Game_Enemy_Desc_ plus the numeric enemy type, for
        /// example Game_Enemy_Desc_7, then scrolls the text to the top after the next fixed update.
        /// </summary>
        private void UpdateCharacterInfo(EnemyType enemyType, int stregth)
        {
            SetStrengthSymbols(stregth);
            CharacterInfoText.text = I2.Loc.LocalizationManager.GetTranslation(string.Format("Game_Enemy_Desc_{0}", (int)enemyType));
            MELRETRACoroutineController.DoAfterFixedUpdate(() =>
            {
                CharacterInfoScrollRect.verticalNormalizedPosition = 1f;
            });
        }

        private void SetStrengthSymbols(int strength)
        {
            ResetStrengthSymbols();
        }

        private void ResetStrengthSymbols()
        {

        }

        public void OnNextCharacterButtonClick()
        {
            _horizontalScrollSnap.NextScreen();
        }

        public void OnPreviousCharacterButtonClick()
        {
            _horizontalScrollSnap.PreviousScreen();
        }

    }
}
