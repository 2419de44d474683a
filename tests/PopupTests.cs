/*
 * Tests the text popup and the generic tween, using a config with linear ease and a constant speed
 * of 50 units per second. The popup test finds the popup as the canvas's newest child and follows
 * its scale, printed alpha and hiding over frames. It then checks that the popup is reused and
 * that the manager survives scene loads. The tween tests count change callbacks and time a
 * constant-speed lerp.
 */
using System.Text.RegularExpressions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class PopupTests
{
    private static TweenConfig Config(bool constantSpeed = false)
    {
        var config = ScriptableObject.CreateInstance<TweenConfig>();
        config.UseConstantLerpSpeed = constantSpeed;
        config.ConstantLerpSpeed = 50f;
        config.LerpEase = Ease.Linear;
        return config;
    }

    [Fact]
    public void ShowTextPopupFadesAndGrowsInThenHidesAndReusesThePopup()
    {
        Play.Reset();
        SceneManager.LoadScene("GameScene");
        Play.Frames(1);
        Transform canvas = CanvasReference.Instance.transform;
        UIPopupManager.Instance.ShowTextPopup("One");
        // The popup is the last child of the canvas after the first show.
        Transform popup = canvas.GetChild(canvas.childCount - 1);
        Play.Frames(30);
        Assert.InRange(popup.localScale.x, 0.5f, 0.99f);
        Play.Frames(40);
        Assert.False(popup.gameObject.activeSelf);
        string screen = Play.Screen.ToString();
        Assert.Contains("PopupText: One", screen);
        // Alpha prints in rising order, 0.2x, then 0.5x, then 1.00, before the popup hides.
        Assert.Matches(new Regex(@"PopupText alpha 0\.2\d[\s\S]*PopupText alpha 0\.5\d[\s\S]*PopupText alpha 1\.00[\s\S]*hide TextPopup"), screen);

        int children = canvas.childCount;
        UIPopupManager.Instance.ShowTextPopup("Two");
        Play.Frames(20);
        // Asked again while showing, it starts over from nothing with the new text.
        UIPopupManager.Instance.ShowTextPopup("Three");
        Play.Frames(1);
        Assert.True(popup.gameObject.activeSelf);
        Assert.InRange(popup.localScale.x, 0f, 0.2f);
        // No new popup is made for the later texts.
        Assert.Equal(children, canvas.childCount);
        Assert.Contains("PopupText: Three", Play.Screen.ToString());

        UIPopupManager manager = UIPopupManager.Instance;
        SceneManager.LoadScene("LobbyScene");
        SceneManager.LoadScene("GameScene");
        // The manager keeps the same instance across a lobby and game scene load.
        Assert.True(manager == UIPopupManager.Instance);
    }

    [Fact]
    public void IntTweenReportsOnlyRealChanges()
    {
        var tween = new TweenUtil<int>(Config());
        int updates = 0, changes = 0;
        tween.OnUpdate(_ => updates++);
        tween.OnValueChangedUpdate(_ => changes++);
        tween.StartLerp(0, 3);
        Play.Frames(70);
        // From 0 to 3, the integer value changes three times, to 1, 2 and 3, while plain updates
        // fire far more often.
        Assert.Equal(3, changes);
        Assert.True(updates > 30);
    }

    [Fact]
    public void ConstantSpeedTakesDistanceOverSpeedSeconds()
    {
        var tween = new TweenUtil<float>(Config(constantSpeed: true));
        // 200 units at 50 per second take 4 s, or 240 frames: the lerp is still running after 234
        // frames and done after 244.
        tween.StartLerp(0f, 200f);
        Play.Frames(234);
        Assert.True(tween.IsLerping);
        Play.Frames(10);
        Assert.False(tween.IsLerping);
        // Back to zero is as far, so it takes as long.
        tween.StartLerp(0f);
        Play.Frames(234);
        Assert.True(tween.IsLerping);
    }
}
