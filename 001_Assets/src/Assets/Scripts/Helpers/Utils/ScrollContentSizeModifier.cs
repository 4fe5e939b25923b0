using UnityEngine;

namespace Assets.Scripts.Helpers.Utils
{
    // Makes each item of a scroll snap one view wide and lines the items up side by side.
    public class ScrollContentSizeModifier : MonoBehaviour
    {
        public void SetScrollSnapItems()
        {
            float itemWidth = GetComponent<RectTransform>().rect.width;

            for (int i = 0; i < transform.childCount; i++)
            {
                RectTransform item = transform.GetChild(i).GetComponent<RectTransform>();
                if (item == null)
                    continue;

                item.sizeDelta = new Vector2(itemWidth, item.sizeDelta.y);
                item.anchoredPosition = new Vector2(i * itemWidth, item.anchoredPosition.y);
            }
        }
    }
}
