// Stand-in for the InControl Unity add-on: input devices and their controls, fed by the host or by a device profile.
// Host side (what the gamepad driver does in Unity): device.SetControl(InputControlType, bool/float) presses or releases
// a control; the value is taken at the start of the next frame (InputManager), so WasPressed/WasReleased hold for one frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    public enum InputControlType
    {
        None,
        LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight,
        RightStickUp, RightStickDown, RightStickLeft, RightStickRight,
        LeftStickX, LeftStickY, RightStickX, RightStickY,
        Action1, Action2, Action3, Action4,
        DPadUp, DPadDown, DPadLeft, DPadRight,
        LeftBumper, RightBumper, LeftTrigger, RightTrigger,
        Start, Options, Button19,
    }

    public class InputControl
    {
        internal static readonly InputControl Null = new InputControl(InputControlType.None);
        internal float _next;
        float _value;
        bool _pressed, _wasPressed;

        public InputControl(InputControlType target)
        {
            Target = target;
        }

        public InputControlType Target { get; private set; }
        internal bool IsButton => Target >= InputControlType.Action1;

        public float Value { get { InputManager.Update(); return _value; } }
        public bool IsPressed { get { InputManager.Update(); return _pressed; } }
        public bool WasPressed { get { InputManager.Update(); return _pressed && !_wasPressed; } }
        public bool WasReleased { get { InputManager.Update(); return !_pressed && _wasPressed; } }

        internal bool Commit(float value)
        {
            bool changed = value != _value;
            _wasPressed = _pressed;
            _value = value;
            _pressed = value != 0f;
            return changed && _pressed;
        }

        public static implicit operator float(InputControl control) => control.Value;
        public static implicit operator bool(InputControl control) => !ReferenceEquals(control, null) && control.IsPressed;
    }

    public class TwoAxisInputControl
    {
        readonly InputControl _x, _y;

        internal TwoAxisInputControl(InputControl x, InputControl y)
        {
            _x = x;
            _y = y;
        }

        public float X => _x.Value;
        public float Y => _y.Value;
        public Vector2 Value => new Vector2(X, Y);
        public Vector2 Vector => Value;
    }

    public class InputDevice
    {
        internal static readonly InputDevice Null = new InputDevice("None");

        readonly Dictionary<InputControlType, InputControl> _controls = new Dictionary<InputControlType, InputControl>();
        internal CustomInputDeviceProfile Profile;

        public string Name;

        public InputDevice(string name)
        {
            Name = name;
            foreach (InputControlType t in Enum.GetValues(typeof(InputControlType)))
            {
                if (t != InputControlType.None)
                    _controls[t] = new InputControl(t);
            }
            LeftStick = new TwoAxisInputControl(LeftStickX, LeftStickY);
            RightStick = new TwoAxisInputControl(GetControl(InputControlType.RightStickX), GetControl(InputControlType.RightStickY));
        }

        public InputControl GetControl(InputControlType type) => _controls.TryGetValue(type, out var c) ? c : InputControl.Null;
        public InputControl GetControlByName(string name) => GetControl((InputControlType)Enum.Parse(typeof(InputControlType), name));

        public InputControl Action1 => GetControl(InputControlType.Action1);
        public InputControl Action2 => GetControl(InputControlType.Action2);
        public InputControl Action4 => GetControl(InputControlType.Action4);
        public InputControl DPadUp => GetControl(InputControlType.DPadUp);
        public InputControl DPadDown => GetControl(InputControlType.DPadDown);
        public InputControl DPadLeft => GetControl(InputControlType.DPadLeft);
        public InputControl DPadRight => GetControl(InputControlType.DPadRight);
        public InputControl LeftBumper => GetControl(InputControlType.LeftBumper);
        public InputControl RightBumper => GetControl(InputControlType.RightBumper);
        public InputControl LeftTrigger => GetControl(InputControlType.LeftTrigger);
        public InputControl RightTrigger => GetControl(InputControlType.RightTrigger);
        public InputControl LeftStickX => GetControl(InputControlType.LeftStickX);
        public InputControl LeftStickY => GetControl(InputControlType.LeftStickY);
        public TwoAxisInputControl LeftStick { get; private set; }
        public TwoAxisInputControl RightStick { get; private set; }

        // The button that went down this frame, else one held down, else a control that is never pressed.
        public InputControl AnyButton
        {
            get
            {
                InputControl held = null;
                foreach (var c in _controls.Values)
                {
                    if (!c.IsButton || !c.IsPressed)
                        continue;
                    if (c.WasPressed)
                        return c;
                    held = held ?? c;
                }
                return held ?? InputControl.Null;
            }
        }

        public void Vibrate(float intensity)
        {
        }

        public void SetControl(InputControlType type, float value)
        {
            _controls[type]._next = value;
        }

        public void SetControl(InputControlType type, bool pressed)
        {
            SetControl(type, pressed ? 1f : 0f);
        }

        // Takes this frame's values; true if a control went to a new non-zero value (the device was used).
        internal bool Commit(bool paused)
        {
            if (Profile != null)
                Profile.Read(this);
            bool used = false;
            foreach (var c in _controls.Values)
                used |= c.Commit(paused ? 0f : Next(c.Target));
            return used;
        }

        float Next(InputControlType t)
        {
            switch (t)
            {
                case InputControlType.LeftStickX: return Next(InputControlType.LeftStickRight) - Next(InputControlType.LeftStickLeft);
                case InputControlType.LeftStickY: return Next(InputControlType.LeftStickUp) - Next(InputControlType.LeftStickDown);
                case InputControlType.RightStickX: return Next(InputControlType.RightStickRight) - Next(InputControlType.RightStickLeft);
                case InputControlType.RightStickY: return Next(InputControlType.RightStickUp) - Next(InputControlType.RightStickDown);
                default: return _controls[t]._next;
            }
        }
    }
}
