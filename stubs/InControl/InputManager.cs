// Stand-in for the InControl Unity add-on: the input manager, the InControlManager component and custom device profiles
// (keyboard and mouse read through UnityEngine.Input). Host side: InputManager.AttachDevice/DetachDevice plug a device in or out.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace InControl
{
    public static class InputManager
    {
        static readonly List<InputDevice> _devices = new List<InputDevice>();
        static InputDevice _active = InputDevice.Null;
        static int _frame = -1;
        static bool _setUp;
        static InputUpdater _updater;
        internal static bool Paused;

        public static ReadOnlyCollection<InputDevice> Devices { get; } = _devices.AsReadOnly();

        public static InputDevice ActiveDevice
        {
            get
            {
                Update();
                return _active;
            }
        }

        public static void AttachDevice(InputDevice device)
        {
            _devices.Add(device);
            if (_active == InputDevice.Null)
                _active = device;
        }

        public static void DetachDevice(InputDevice device)
        {
            _devices.Remove(device);
            if (_active == device)
                _active = _devices.Count > 0 ? _devices[0] : InputDevice.Null;
        }

        // Takes the devices' values once per frame, before the first reader of that frame; a hidden object
        // makes sure it happens every frame, and its loss (a reset of the engine) starts the frame count anew.
        internal static void Update()
        {
            if (_updater == null)
            {
                _frame = -1;
                var go = new GameObject("InControl");
                UnityEngine.Object.DontDestroyOnLoad(go);
                _updater = go.AddComponent<InputUpdater>();
            }
            if (_frame == Time.frameCount)
                return;
            _frame = Time.frameCount;
            foreach (var device in _devices.ToArray())
            {
                if (device.Commit(Paused))
                    _active = device;
            }
        }

        // Attaches a device for every custom profile of the loaded assemblies that supports this platform.
        internal static void Setup()
        {
            if (_setUp)
                return;
            _setUp = true;
            string platform = OperatingSystem.IsWindows() ? "Windows" : OperatingSystem.IsMacOS() ? "Mac" : "Linux";
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types.Where(t => t.IsSubclassOf(typeof(CustomInputDeviceProfile)) && !t.IsAbstract))
                {
                    var profile = (CustomInputDeviceProfile)Activator.CreateInstance(type);
                    if (profile.SupportedPlatforms == null || profile.SupportedPlatforms.Contains(platform))
                        AttachDevice(new InputDevice(profile.Name) { Profile = profile });
                }
            }
        }
    }

    class InputUpdater : MonoBehaviour
    {
        void Update()
        {
            InputManager.Update();
        }
    }

    public class InControlManager : MonoBehaviour
    {
        void OnEnable()
        {
            InputManager.Setup();
        }

        void Update()
        {
            InputManager.Update();
        }

        public void PauseProcessing(bool pause)
        {
            InputManager.Paused = pause;
        }
    }

    public class CustomInputDeviceProfile
    {
        public string Name;
        public string Meta;
        public string[] SupportedPlatforms;
        public float Sensitivity = 1f;
        public float LowerDeadZone;
        public InputControlMapping[] ButtonMappings = new InputControlMapping[0];
        public InputControlMapping[] AnalogMappings = new InputControlMapping[0];

        internal void Read(InputDevice device)
        {
            var mappings = ButtonMappings.Concat(AnalogMappings).ToArray();
            foreach (var m in mappings)
                device.SetControl(m.Target, 0f);
            foreach (var m in mappings)
            {
                float v = m.Source.GetValue();
                if (v > device.GetControl(m.Target)._next)
                    device.SetControl(m.Target, v);
            }
        }
    }

    public class InputControlMapping
    {
        public string Handle;
        public InputControlType Target;
        public InputControlSource Source;
    }

    public abstract class InputControlSource
    {
        public abstract float GetValue();
    }

    public class UnityKeyCodeSource : InputControlSource
    {
        public KeyCode[] KeyCodeList;

        public UnityKeyCodeSource(params KeyCode[] keyCodeList)
        {
            KeyCodeList = keyCodeList;
        }

        public override float GetValue() => KeyCodeList.Any(Input.GetKey) ? 1f : 0f;
    }

    public class UnityMouseButtonSource : InputControlSource
    {
        readonly int _button;

        public UnityMouseButtonSource(int button)
        {
            _button = button;
        }

        public override float GetValue() => Input.GetMouseButton(_button) ? 1f : 0f;
    }
}
