/*
 * On Awake, sets the sibling CanvasScaler's width-or-height match to TargetMatch only when the
 * screen aspect ratio is below MinAspectRatio.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Helpers
{
    public class CanvasMatchArranger : MonoBehaviour
    {
        public float MinAspectRatio;
        public float TargetMatch;
        
        private void Awake()
        {
            CanvasScaler canvasScaler = GetComponent<CanvasScaler>();
            
            if (PousmashUtil.AspectRatio >= MinAspectRatio)
            {
                return;
            }

            canvasScaler.matchWidthOrHeight = TargetMatch;
        }
    }
}
