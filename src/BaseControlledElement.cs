using System.Collections.Generic;

// A button that the gamepad works.
public class BaseControlledElement
{
    UIButton _button;
    List<ControllerManager.MappingInfo> _mappings;

    public BaseControlledElement(UIButton button, List<ControllerManager.MappingInfo> mappings)
    {
        _button = button;
        _mappings = mappings;
    }

    // A mapped action presses the button: a TAP to its input delegate.
    public void OnAction(ControlledActions.ActionType type, ControlledActions.ActionState state)
    {
        if (_button != null && _mappings.Exists(m => m.Type == type && m.State == state))
            _button.OnInput(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });
    }
}
