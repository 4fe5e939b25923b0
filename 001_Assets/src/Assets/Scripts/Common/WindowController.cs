/*
 * Switches between the main menu and game screens by toggling their root transforms and the
 * matching background image, and raises WindowOpened and WindowClosed so other code can react.
 * Assigning CurrentWindow is the entry point. It records the old window in PreviousWindow, closes
 * it, stores the new value and opens it, in that order, so listeners see the close event before
 * the open event. Only MainMenu and Game map to a transform. Any other MainWindows value only logs
 * a warning and fires no event. The game background is drawn at random from GameBackgroundTextures
 * each time the game window opens.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Common
{
    public class WindowController : MonoBehaviour
    {
        public event Action<MainWindows> WindowOpened;
        public event Action<MainWindows> WindowClosed;

        public MainWindows PreviousWindow { get; set; }

        public Transform MainMenuTransform;
        public Transform GameTransform;

        public UnityEngine.UI.RawImage GeneralBackground;
        public UnityEngine.UI.RawImage GameBackground;

        public Texture TextureMainMenu;
        public Texture[] GameBackgroundTextures;

        private MainWindows _currentWindow;
        private CommonUIController _commonUiController;

        /// <summary>
        /// Setting the value that is already current still closes and reopens that window, firing
        /// both events and, for Game, picking a new random background.
        /// </summary>
        public MainWindows CurrentWindow
        {
            get { return _currentWindow; }
            set
            {
                PreviousWindow = _currentWindow;
                CloseWindow(_currentWindow);
                _currentWindow = value;
                OpenWindow(_currentWindow);
            }
        }

        private void Awake()
        {
            // Depends on PouSmash.Instance already holding its CommonUiController when this Awake
            // runs.
            _commonUiController = PouSmash.Instance.CommonUiController;
        }

        #region WINDOW PROCESSES

        public void OpenWindow(MainWindows window)
        {
            var windowTransform = GetWindowTransform(window);

            if (windowTransform != null)
            {
                // Other enum values never reach this switch, because GetWindowTransform returns
                // null for them.
                switch (window)
                {
                    case MainWindows.MainMenu:

                        GameBackground.gameObject.SetActive(false);
                        GeneralBackground.texture = TextureMainMenu;
                        GeneralBackground.gameObject.SetActive(true);

                        break;
                    case MainWindows.Game:

                        GeneralBackground.gameObject.SetActive(false);
                        GameBackground.texture = GetRandomTexture();
                        GameBackground.gameObject.SetActive(true);

                        break;

                } 

                // The window is activated before the event fires, so WindowOpened handlers see it
                // already active.
                windowTransform.gameObject.SetActive(true);
                FireWindowOpened(window);
            }
            else
                Debug.LogWarning("WindowController.cs >> Transform is null for > " + window);
        }

        public void CloseWindow(MainWindows window)
        {
            if (GetWindowTransform(window) != null)
            {
                GetWindowTransform(window).gameObject.SetActive(false);
                FireWindowClosed(window);
            }
            else
                Debug.LogWarning("WindowController.cs >> Transform is null for > " + window);
        }

        private Transform GetWindowTransform(MainWindows window)
        {
            switch (window)
            {
                case MainWindows.MainMenu:
                    return MainMenuTransform;

                case MainWindows.Game:
                    return GameTransform;

                default:
                    return null;
            }
        }

        #endregion

        #region PRIVATE AND PROTECTED METHODS

        private Texture GetRandomTexture()
        {
            // The integer Range excludes its upper bound, so with 4 textures the index is 0 to 3.
            // GameBackgroundTextures must not be empty, or the indexing throws.
            var randomIndex = UnityEngine.Random.Range(0, GameBackgroundTextures.Length);
            return GameBackgroundTextures[randomIndex];
        }

        #endregion

        #region TOP BUTTON EVENTS

        public void BackButtonClicked()
        {
            switch (CurrentWindow)
            {
                case MainWindows.Game:
                    break;
            }
        }

        public void MainMenuButtonClicked()
        {
        }

        #endregion

        #region EVENTS

        private void FireWindowOpened(MainWindows window)
        {
            // The null check skips the call when nothing is subscribed.
            if (WindowOpened != null)
                WindowOpened(window);
        }

        private void FireWindowClosed(MainWindows window)
        {
            if (WindowClosed != null)
                WindowClosed(window);
        }

        #endregion
    }
}
