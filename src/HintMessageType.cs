/// <summary>
/// Kinds of hint that the host passes to Loading; None is its default.
/// </summary>
public enum HintMessageType
{
    None,
    Factoid,
    DeathFromBullet,
    DeathFromGrenade,
    DeathFromMine,
    DeathFromPlane,
    DeathFromTank,
    SkippedPlanes
}
