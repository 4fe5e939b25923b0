/*
 * Serializable tween settings: start and end vectors, a LeanTween ease type, and a duration in
 * seconds.
 */
using UnityEngine;

[System.Serializable]
public class TweenObject
{
   public Vector3 StartVector = Vector3.one;
   public Vector3 EndVector = Vector3.one;
   public LeanTweenType TweenType = LeanTweenType.easeInOutBack;
   public float TweenTime = 0.5f;

}
