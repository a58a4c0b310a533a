// Stand-in for the game's SystemInput: each controller's input (pads 0-3, keyboards 4-7), read once a
// frame from the engine's Input (keys) and the pad library's devices, with optional bindings.
using System.Collections.Generic;
using InControl;
using UnityEngine;

public class SystemInput : Singleton<SystemInput>
{
    // A controller's custom binding: per eInput a KeyCode (keyboards) or pad control + 1 (negative for
    // the negative half of an axis); 0 keeps the default.
    private class ControllerBinding
    {
        public int[] m_binding;
    }

    private class ControllerInput
    {
        public int m_controllerId;
        public ControllerBinding m_controllerBinding = new ControllerBinding();
        public bool[] m_held = new bool[(int)eInput.Count];
        public bool[] m_down = new bool[(int)eInput.Count];
    }

    private static readonly KeyCode[][] KeyboardDefaults =
    {
        new[] { KeyCode.UpArrow, KeyCode.W },
        new[] { KeyCode.DownArrow, KeyCode.S },
        new[] { KeyCode.LeftArrow, KeyCode.A },
        new[] { KeyCode.RightArrow, KeyCode.D },
        new[] { KeyCode.Return, KeyCode.KeypadEnter },
        new[] { KeyCode.Escape, KeyCode.Backspace },
        new[] { KeyCode.Space },
        new[] { KeyCode.J },
        new[] { KeyCode.K },
        new[] { KeyCode.Escape, KeyCode.P },
    };

    private static readonly InputControlType[][] PadDefaults =
    {
        new[] { InputControlType.DPadUp, InputControlType.LeftStickUp },
        new[] { InputControlType.DPadDown, InputControlType.LeftStickDown },
        new[] { InputControlType.DPadLeft, InputControlType.LeftStickLeft },
        new[] { InputControlType.DPadRight, InputControlType.LeftStickRight },
        new[] { InputControlType.Action1 },
        new[] { InputControlType.Action2 },
        new[] { InputControlType.Action1 },
        new[] { InputControlType.Action3 },
        new[] { InputControlType.Action4 },
        new[] { InputControlType.Start, InputControlType.Menu },
    };

    private ControllerInput[] m_controllerInput;
    private bool m_cabinetMode;
    private Vector2 m_mousePos;
    private Vector3 m_lastMouseScreen;

    protected override void Awake()
    {
        base.Awake();
        m_controllerInput = new ControllerInput[8];
        for (int i = 0; i < m_controllerInput.Length; i++) m_controllerInput[i] = new ControllerInput { m_controllerId = i };
    }

    private int m_updatedFrame = -1;

    private void Update()
    {
        EnsureUpdated();
        UpdateMouseInput();
    }

    // The controllers are read once a frame, by whoever asks first.
    private void EnsureUpdated()
    {
        if (m_updatedFrame == Time.frameCount) return;
        m_updatedFrame = Time.frameCount;
        UpdateInternal();
    }

    private void UpdateInternal()
    {
        foreach (ControllerInput c in m_controllerInput)
            for (int i = 0; i < (int)eInput.Count; i++)
            {
                bool held = Held(c, i);
                c.m_down[i] = held && !c.m_held[i];
                c.m_held[i] = held;
            }
    }

    private static bool Held(ControllerInput c, int input)
    {
        int[] binding = c.m_controllerBinding != null ? c.m_controllerBinding.m_binding : null;
        int bound = binding != null && input < binding.Length ? binding[input] : 0;
        if (c.m_controllerId >= 4)
        {
            if (bound != 0) return Input.GetKey((KeyCode)bound);
            if (c.m_controllerId != 4) return false;
            foreach (KeyCode k in KeyboardDefaults[input]) if (Input.GetKey(k)) return true;
            return false;
        }
        InputDevice dev = InputManager.Devices != null && c.m_controllerId < InputManager.Devices.Count
            ? InputManager.Devices[c.m_controllerId] : null;
        if (dev == null) return false;
        if (bound != 0) return PadHeld(dev, (InputControlType)(Mathf.Abs(bound) - 1), bound < 0);
        foreach (InputControlType t in PadDefaults[input]) if (PadHeld(dev, t, false)) return true;
        return false;
    }

    private static bool PadHeld(InputDevice dev, InputControlType type, bool negative)
    {
        InputControl control = dev.GetControl(type);
        if (control == null || control == InputControl.Null) return false;
        return negative ? control.Value <= -0.5f : control.Value >= 0.5f;
    }

    private void UpdateMouseInput()
    {
        Vector3 screen = Input.mousePosition;
        if (screen != m_lastMouseScreen) Cursor.visible = true;
        m_lastMouseScreen = screen;
        m_mousePos = new Vector2(screen.x, screen.y);
    }

    // The input was pressed this frame on any controller.
    public static bool InputDown(eInput input)
    {
        if (!Singleton<SystemInput>.HasInstance()) return false;
        Instance.EnsureUpdated();
        foreach (ControllerInput c in Instance.m_controllerInput)
            if (c.m_down[(int)input]) return true;
        return false;
    }

    // The input was pressed this frame on the player's controller (any, for a player without one).
    public static bool InputDown(eInput input, int playerId)
    {
        PlayerData player = SystemPlayers.GetPlayer(playerId);
        if (player == null || player.ControllerId == eController.None) return InputDown(input);
        return InputDown(input, player.ControllerId);
    }

    public static bool InputDown(eInput input, eController controller)
    {
        if (!Singleton<SystemInput>.HasInstance()) return false;
        Instance.EnsureUpdated();
        int c = (int)controller;
        if (c < 0 || c >= Instance.m_controllerInput.Length) return InputDown(input);
        return Instance.m_controllerInput[c].m_down[(int)input];
    }

    public static bool InputHeld(eInput input, eController controller)
    {
        if (!Singleton<SystemInput>.HasInstance()) return false;
        Instance.EnsureUpdated();
        int c = (int)controller;
        return c >= 0 && c < Instance.m_controllerInput.Length && Instance.m_controllerInput[c].m_held[(int)input];
    }

    public static bool GetShouldPause(int playerId)
    {
        return InputDown(eInput.Pause, playerId);
    }

    public static bool GetShouldPause()
    {
        return InputDown(eInput.Pause);
    }

    public static bool GetCabinetMode()
    {
        return Singleton<SystemInput>.HasInstance() && Instance.m_cabinetMode;
    }

    public static Vector2 GetMousePos()
    {
        return Singleton<SystemInput>.HasInstance() ? Instance.m_mousePos : Vector2.zero;
    }

    // A controller's binding (null for the defaults), and setting or clearing it.
    public static int[] GetBinding(eController controller)
    {
        return Instance.m_controllerInput[(int)controller].m_controllerBinding.m_binding;
    }

    public bool GetControllerHasBinding(eController controller)
    {
        int c = (int)controller;
        return c >= 0 && c < m_controllerInput.Length && m_controllerInput[c].m_controllerBinding.m_binding != null;
    }

    public static void SetBinding(eController controller, int[] binding)
    {
        Instance.m_controllerInput[(int)controller].m_controllerBinding.m_binding = binding;
    }
}
