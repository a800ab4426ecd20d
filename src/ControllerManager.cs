using System.Collections.Generic;

public static class ControllerManager
{
    // A gamepad action in a state, mapped to the element that it works and that element's target.
    public class MappingInfo
    {
        public ControlledActions.ActionType Type;
        public ControlledActions.ActionState State;
        public string Element;
        public string Target;

        public MappingInfo(ControlledActions.ActionType type, ControlledActions.ActionState state, string element, string target)
        {
            Type = type;
            State = state;
            Element = element;
            Target = target;
        }
    }

    // The element for the button, with the mappings that name it; null when none does.
    public static BaseControlledElement GetControlledElementFromObject(string name, UIButton button, List<MappingInfo> mappings)
    {
        List<MappingInfo> own = mappings.FindAll(m => m.Element == name);
        return own.Count > 0 ? new BaseControlledElement(button, own) : null;
    }
}
