// Stand-in for the pad library's InControl.InputControl: one control of a pad, its value this frame
// and the last.
namespace InControl
{
    public class InputControl
    {
        public static readonly InputControl Null = new InputControl(InputControlType.None);

        public InputControlType Target;
        public float Value;
        public float LastValue;

        public InputControl(InputControlType target)
        {
            Target = target;
        }

        public bool IsPressed
        {
            get { return Value >= 0.5f; }
        }

        public bool WasPressed
        {
            get { return Value >= 0.5f && LastValue < 0.5f; }
        }

        // A new frame's value: the current one becomes the last.
        public void UpdateWithValue(float value)
        {
            LastValue = Value;
            Value = value;
        }
    }
}
