/*
 * Shows a tutorial instruction panel. A call to SetInstructionText writes the text, shows the
 * continue button only when the step is clickable, and places an optional girl sprite and arrow
 * before moving the panel and activating it. The girl and arrow layout comes from two enums whose
 * numeric values index the inspector arrays TutorialGirls and ArrowTransforms. Pressing continue
 * raises ContinueToTutorial so a listener can advance the tutorial, and DisableInstructionsObject
 * hides the panel again.
 */
using System;
using Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Tutorial.Instructions
{
    public class View_Tutorial_Instructions : MonoBehaviour
    {
        //assets refrences
        public Image ImageBgGirl;
        public Image ImageArrow;
        public Text TextInstruction;
        public Button ButtonContinue;

        //specifics
        public Sprite[] TutorialGirls;
        /// <summary>
        /// One anchor per TutorialGirlDirections value, in enum order. The arrow snaps to the
        /// anchor at index value minus one, so nine entries are needed.
        /// </summary>
        public Transform[] ArrowTransforms;
        private bool _isClickable = false;
        /// <summary>
        /// World-space distance between the arrow and the girl along the chosen side. For example,
        /// RightTop puts the girl 0.75 units to the right of the arrow.
        /// </summary>
        private const float girlDisplacementOffsetMultiplier = 0.75f;

        /// <summary>
        /// None is 0 and hides the girl. The other values minus one index TutorialGirls, so Happy,
        /// Nervous and Scare use sprites 0, 1 and 2.
        /// </summary>
        public enum TutorialGirlTypes : byte
        {
            None,
            Happy,
            Nervous,
            Scare
        };

        public enum TutorialGirlDirections : byte
        {
            /// <summary>
            /// Starts at 1 so that value minus one gives a zero-based index into ArrowTransforms,
            /// from LeftBottom at 0 through BottomRight at 8.
            /// </summary>
            LeftBottom = 1,
            LeftCenter,
            LeftTop,
            RightBottom,
            RightCenter,
            RightTop,
            BottomLeft, 
            BottomCenter,
            BottomRight
        };

        public event Action ContinueToTutorial;

        public void EnableInstructionsObject(Vector2 showPosition)
        {
            // Sets the position relative to the parent, while SetTutorialGirl places the girl and
            // arrow in world space.
            transform.localPosition = showPosition;
            gameObject.SetActive(true);
        }

        /// <summary>
        /// deactivates object
        /// </summary>
        public void DisableInstructionsObject()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// initializes and activates the tutorial instructions object
        /// </summary>
        /// <param name="text"></param>
        /// <param name="isClickable"></param>
        /// <param name="showPosition"></param>
        /// <param name="tutorialGirlType"></param>
        /// <param name="tutorialGirlDirection"></param>
        public void SetInstructionText(string text, bool isClickable, Vector2 showPosition, TutorialGirlTypes tutorialGirlType = TutorialGirlTypes.None, TutorialGirlDirections tutorialGirlDirection = TutorialGirlDirections.LeftBottom)
        {
            _isClickable = isClickable;

            TextInstruction.text = text;
            ButtonContinue.gameObject.SetActive(isClickable);

            // Layout runs before the object is activated, so the panel appears already arranged.
            SetTutorialGirl(tutorialGirlType, tutorialGirlDirection);
            EnableInstructionsObject(showPosition);
        }

        private void SetTutorialGirl(TutorialGirlTypes tutorialGirlType, TutorialGirlDirections tutorialGirlDirection)
        {
            //in case there is no girl
            switch (tutorialGirlType)
            {
                case TutorialGirlTypes.None:
                    ImageArrow.gameObject.SetActive(false);
                    ImageBgGirl.gameObject.SetActive(false);
                    break;
                case TutorialGirlTypes.Happy:
                case TutorialGirlTypes.Nervous:
                case TutorialGirlTypes.Scare:
                    Quaternion quatGirl;
                    Quaternion quatArrow;
                    Vector2 girlDisVec;

                    //setting the rotation according to the bg girl and arrow position
                    switch (tutorialGirlDirection)
                    {
                        // A Y rotation of 180 mirrors an image horizontally and a Z rotation turns
                        // it in the UI plane. Left and bottom-left layouts keep the girl
                        // unmirrored, right and bottom-right layouts mirror her, and the arrow
                        // gets its own turn per direction.
                        case TutorialGirlDirections.LeftBottom:
                        case TutorialGirlDirections.LeftCenter:
                            quatGirl = Quaternion.Euler(0, 0, 0);
                            quatArrow = Quaternion.Euler(0, 0, 0);
                            girlDisVec = Vector2.left * girlDisplacementOffsetMultiplier;
                            break;
                        case TutorialGirlDirections.LeftTop:
                            quatGirl = Quaternion.Euler(0, 0, 0);
                            quatArrow = Quaternion.Euler(0, 180, 180);
                            girlDisVec = Vector2.left * girlDisplacementOffsetMultiplier;
                            break;
                        case TutorialGirlDirections.RightBottom:
                        case TutorialGirlDirections.RightCenter:
                            quatGirl = Quaternion.Euler(0, 180, 0);
                            quatArrow = Quaternion.Euler(0, 180, 0);
                            girlDisVec = Vector2.right * girlDisplacementOffsetMultiplier;
                            break;
                        case TutorialGirlDirections.RightTop:
                            quatGirl = Quaternion.Euler(0, 180, 0);
                            quatArrow = Quaternion.Euler(0, 0, 180);
                            girlDisVec = Vector2.right * girlDisplacementOffsetMultiplier;
                            break;
                        case TutorialGirlDirections.BottomLeft:
                        case TutorialGirlDirections.BottomCenter:
                            quatGirl = Quaternion.Euler(0, 0, 0);
                            quatArrow = Quaternion.Euler(0, 0, 90);
                            girlDisVec = Vector2.down * girlDisplacementOffsetMultiplier;
                            break;
                        case TutorialGirlDirections.BottomRight:
                            quatGirl = Quaternion.Euler(0, 180, 0);
                            quatArrow = Quaternion.Euler(0, 180, 90);
                            girlDisVec = Vector2.down * girlDisplacementOffsetMultiplier;
                            break;
                        // Falls back to the LeftBottom layout.
                        default:
                            quatGirl = Quaternion.Euler(0, 0, 0);
                            quatArrow = Quaternion.Euler(0, 0, 0);
                            girlDisVec = Vector2.left * girlDisplacementOffsetMultiplier;
                            break;
                    }

                    ImageArrow.transform.rotation = quatArrow;
                    // The arrow is placed first because the girl's position below is computed from
                    // it.
                    ImageArrow.transform.position = ArrowTransforms[(byte)tutorialGirlDirection - 1].position;
                    ImageArrow.gameObject.SetActive(true);

                    ImageBgGirl.sprite = TutorialGirls[(byte)tutorialGirlType - 1];
                    ImageBgGirl.transform.rotation = quatGirl;
                    // The Vector2 cast drops the arrow's Z, so the girl lands at Z 0 in world
                    // space. With BottomLeft, for example, she sits 0.75 units below the arrow.
                    ImageBgGirl.transform.position = (Vector2)ImageArrow.transform.position + girlDisVec;
                    ImageBgGirl.gameObject.SetActive(true);
                    break;
            }
        }

        public void OnContinueButtonClicked()
        {
            FireContinueToTutorial();
        }

        private void FireContinueToTutorial()
        {
            // The null check lets the button be pressed when nothing has subscribed; otherwise
            // every subscriber is called with no arguments.
            if (ContinueToTutorial != null)
            {
                ContinueToTutorial();
            }
        }

    }
}
