/*
 * Activates a one-line popup and tweens it from 0 to 1, fading the text and background in while
 * scaling it up, then deactivates it when the tween completes.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextPopup : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI textMeshPro;
    [SerializeField] private Image background;
    [SerializeField] private TweenConfig tweenConfig;

    private Vector2 startingScale;
    private TweenUtil<float> tween;

    private void Awake() {
        // The scale read once here is the full size the tween grows toward; every popup scales
        // from this value, not from the current scale.
        startingScale = transform.localScale;

        tween = new TweenUtil<float>(tweenConfig);
        tween.OnUpdate(OnLerpUpdate);
        tween.OnComplete(OnLerpCompleteEnd);
    }

    public void Init(string text) {
        gameObject.SetActive(true);
        textMeshPro.text = text;
        tween.StartLerp(0, 1);
    }
    private void OnLerpUpdate(float lerpAmount) {
        textMeshPro.alpha = lerpAmount;
        // Only alpha changes; the background keeps its current red, green and blue.
        background.color = new Color(background.color.r, background.color.g, background.color.b, lerpAmount);
        transform.localScale = startingScale * lerpAmount;
    }

    /// <summary>
    /// The popup hides as soon as it reaches full size; Init reactivates it for the next message.
    /// </summary>
    private void OnLerpCompleteEnd() {
        gameObject.SetActive(false);
    }
}
