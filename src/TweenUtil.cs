/*
 * Wraps a DOTween tween that moves an int or float value toward a target and reports each frame to
 * callbacks. StartLerp builds a new tween when none is active and otherwise retargets the running
 * one with ChangeValues. The tween's setter writes into currentValue, which OnLerpUpdate passes to
 * the update callback, and also to the change callback when it differs from the previous frame.
 * The callbacks are stored by the On methods and can be set before or after a lerp starts.
 */
using System;
using DG.Tweening;
using Unity.Mathematics;
using UnityEngine;

public class TweenUtil<T> where T : struct
{
    private TweenConfig config;

    private Tweener tween;

    private T currentValue;
    /// <summary>
    /// False before the first StartLerp and once the tween is no longer active, which is when
    /// StartLerp builds a new tween instead of retargeting.
    /// </summary>
    public bool IsLerping => tween != null && tween.active;

    private System.Action<T> onUpdate;

    private System.Action<T> onValueChangedUpdate;
    private System.Action onComplete;

    /// <summary>
    /// Value seen on the previous update, starting at default(T), so a first frame at zero does not
    /// count as a change.
    /// </summary>
    private T lastValue;

    public TweenUtil(TweenConfig config)
    {
        this.config = config;
    }

    public void StartLerp(T startValue, T endValue)
    {
        this.currentValue = startValue;

        if(tween == null || !tween.active)
        {
            // With constant speed, duration is the distance divided by speed: 0 to 200 at 50 per
            // second gives 4 seconds.
            float duration = config.UseConstantLerpSpeed ? math.abs(Convert.ToSingle(endValue) - Convert.ToSingle(currentValue)) / config.ConstantLerpSpeed : config.LerpDuration;

            if(typeof(T) == typeof(int))
            {
                // The setter casts the tween's int back to T through object, which only works
                // because T was just checked to be int.
                tween = DOTween.To(getter: () => Convert.ToInt32(currentValue), setter: (x) => currentValue = (T)(System.Object)x, Convert.ToInt32(endValue), duration: duration)
                    .OnUpdate(OnLerpUpdate)
                    .OnComplete(OnLerpComplete);

                if(config.UseAnimationCurve)
                   tween.SetEase(config.LerpAnimationCurve);
                else
                   tween.SetEase(config.LerpEase);

            }
            else if(typeof(T) == typeof(float))
            {
                tween = DOTween.To(getter: () => Convert.ToSingle(currentValue), setter: (x) => currentValue = (T)(System.Object)x, Convert.ToSingle(endValue), duration: duration)
                    .OnUpdate(OnLerpUpdate)
                    .OnComplete(OnLerpComplete);

                if(config.UseAnimationCurve)
                   tween.SetEase(config.LerpAnimationCurve);
                else
                   tween.SetEase(config.LerpEase);
            }
        }
        else
        {
            // Duration follows the same rule as above, measured from the given start; ChangeValues
            // resets the running tween's start, end and duration while keeping its ease and
            // callbacks.
            float duration = config.UseConstantLerpSpeed ? math.abs(Convert.ToSingle(endValue) - Convert.ToSingle(currentValue)) / config.ConstantLerpSpeed : config.LerpDuration;

            if(typeof(T) == typeof(int))
            {
                tween.ChangeValues(Convert.ToInt32(currentValue), Convert.ToInt32(endValue), duration);
            }
            else if(typeof(T) == typeof(float))
            {
                tween.ChangeValues(Convert.ToSingle(currentValue), Convert.ToSingle(endValue), duration);
            }
        }
    }
    
    /// <summary>
    /// Continues from wherever the last lerp left currentValue, which is default(T) before any
    /// lerp.
    /// </summary>
    public void StartLerp(T endValue)
    {
        StartLerp(currentValue, endValue);
    }

    private void OnLerpUpdate()
    {
        onUpdate?.Invoke(currentValue); 

        if(typeof(T) == typeof(int))
        {
            // Int frames that repeat a value are skipped: updates of 3, 3, 4 fire on the first 3
            // and on 4 only.
            if(Convert.ToInt32(currentValue) != Convert.ToInt32(lastValue))
                onValueChangedUpdate?.Invoke(currentValue);
        }
        else if(typeof(T) == typeof(float))
        {
            if(Convert.ToSingle(currentValue) != Convert.ToSingle(lastValue))
                onValueChangedUpdate?.Invoke(currentValue);
        }

        lastValue = currentValue;
    }

    private void OnLerpComplete()
    {
        onComplete?.Invoke();
    }

    /// <summary>
    /// Each call replaces the earlier callback rather than adding to it.
    /// </summary>
    public void OnUpdate(System.Action<T> onUpdate)
    {
        this.onUpdate = onUpdate;
    }

    public void OnValueChangedUpdate(System.Action<T> onValueChangedUpdate)
    {
        this.onValueChangedUpdate = onValueChangedUpdate;
    }

    public void OnComplete(System.Action onComplete)
    {
        this.onComplete = onComplete;
    }
}
