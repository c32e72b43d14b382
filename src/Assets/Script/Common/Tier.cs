/// <summary>
/// Defines two int-backed tiers, with TIER_LIVE as zero and TIER_DEV implicitly one.
/// </summary>
public enum DA_LOGGING_TIER : int
{
    TIER_LIVE = 0,
    TIER_DEV,
}
