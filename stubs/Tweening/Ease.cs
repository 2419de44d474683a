// Small working replacement of DG.Tweening, written from what the game calls: the eases it names.
namespace DG.Tweening;

public enum Ease
{
    Linear,
    OutQuad,
}

internal static class EaseMath
{
    /// <summary>Maps the elapsed fraction (0 to 1) to the eased fraction.</summary>
    public static float Evaluate(Ease ease, float t) => ease == Ease.OutQuad ? t * (2f - t) : t;
}
