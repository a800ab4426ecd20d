/// <summary>
/// Names the gamepad actions, and Down, the only state a mapping can name.
/// </summary>
public static class ControlledActions
{
    public enum ActionType { A, B, X, Y, RightShoulder, LeftShoulder }
    public enum ActionState { Down }
}
