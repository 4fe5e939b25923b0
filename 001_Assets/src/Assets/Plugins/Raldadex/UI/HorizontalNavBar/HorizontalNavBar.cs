using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Plugins.Raldadex.UI.HorizontalNavBar
{
    // A row of tab buttons: the first active-item-count of them can be chosen, the chosen one is marked by being
    // not clickable, and a click on another reports its index.
    public class HorizontalNavBar : MonoBehaviour
    {
        public List<Button> Items = new List<Button>();

        public event Action<int, Button> OnItemSelect;

        private int _activeItemCount = int.MaxValue;
        private int _activeItemIndex = -1;

        private void Awake()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                int index = i;
                Items[i].onClick.AddListener(() => SelectItem(index));
            }
        }

        public void SetActiveItemCount(int count)
        {
            _activeItemCount = count;
            RefreshItems();
        }

        public void SetActiveItem(int index)
        {
            _activeItemIndex = index;
            RefreshItems();
        }

        private void SelectItem(int index)
        {
            if (index >= _activeItemCount)
                return;

            SetActiveItem(index);

            if (OnItemSelect != null)
                OnItemSelect(index, Items[index]);
        }

        private void RefreshItems()
        {
            for (int i = 0; i < Items.Count; i++)
                Items[i].interactable = i < _activeItemCount && i != _activeItemIndex;
        }
    }
}
