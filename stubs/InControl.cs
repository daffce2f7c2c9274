// Stand-in for the controller library (InControl): the devices plugged in, with the buttons that the host
// marks as pressed in a frame.
using System.Collections.Generic;

namespace InControl
{
    public class InputControl
    {
        public bool WasPressed;
    }

    public class InputDevice
    {
        public readonly InputControl DPadLeft = new(), DPadRight = new(), DPadUp = new(), DPadDown = new(),
            LeftBumper = new(), RightBumper = new(), Action2 = new();
    }

    public static class InputManager
    {
        public static readonly List<InputDevice> Devices = new();
    }
}
