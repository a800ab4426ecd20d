// Where the player stands in the tutorial; the game's progress sets it.
public static class TutorialHelper
{
    public static bool IsFirstMission;
    public static bool IsSecondMission;
    public static bool IsNextMission;
    public static bool IsForcingPurchase;
}
