// Replacement for Unity UI Extensions' HorizontalScrollSnap (the game's variant): the screens are the objects given
// to AddChild (placed under it); going to a screen makes it the current one at once and reports it through CurrentScreenHasChanged.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI.Extensions
{
    public class HorizontalScrollSnap : MonoBehaviour
    {
        private readonly List<GameObject> _screens = new List<GameObject>();
        private int _currentScreen;

        public event Action<GameObject> CurrentScreenHasChanged;

        public int ScreenCount => _screens.Count;

        public int CurrentScreen() => _currentScreen;

        public void AddChild(GameObject go)
        {
            go.transform.SetParent(transform, false);
            _screens.Add(go);
        }

        public void GoToScreen(int screenIndex)
        {
            if (screenIndex < 0 || screenIndex >= ScreenCount)
                return;
            _currentScreen = screenIndex;
            CurrentScreenHasChanged?.Invoke(_screens[screenIndex]);
        }

        public void NextScreen() => GoToScreen(_currentScreen + 1);

        public void PreviousScreen() => GoToScreen(_currentScreen - 1);
    }
}
