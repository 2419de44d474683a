/*
 * Holds interpolation settings as an asset: it selects constant-speed lerping or an animation
 * curve, and stores the speed, duration and DOTween ease defaults.
 */
using DG.Tweening;
using UnityEngine;

[CreateAssetMenu(fileName = "TweenConfig", menuName = "TweenConfig")]
public class TweenConfig : ScriptableObject
{
    public bool     UseConstantLerpSpeed;
    public bool     UseAnimationCurve;
    public AnimationCurve LerpAnimationCurve;
    public float    ConstantLerpSpeed = 10f;
    public float    LerpDuration      = 1f;
    public Ease     LerpEase          = Ease.OutQuad;
}
