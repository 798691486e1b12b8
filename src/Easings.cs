/// <summary>
/// Named timing curves for AnimUtil; Linear returns progress unchanged.
/// </summary>
public static class Easings
{
    public static readonly AnimUtil.TimingFunction Linear = t => t;
}
