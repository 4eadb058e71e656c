/*
 * Builds keyboard-and-mouse bindings for an InControl custom device profile from a JSON config in
 * the app's persistent data folder. The KeyboardControls constructor asks GetConfig for an
 * InputConfig. That config is parsed from the file if possible; otherwise the built-in defaults
 * are used and written to that file. InputConfig turns each InputItem into an InputControlMapping,
 * and each item converts its source strings into a mouse-button or key-code source. Source names
 * other than the mouse names go through Enum.Parse, so they must match Unity KeyCode member names
 * exactly.
 */
using InControl;

[System.Serializable]
public class InputItem
{
    public string Handle;
    public InputControlType Target;
    /// <summary>
    /// Each entry is a Unity KeyCode member name; "MouseButton0" to "MouseButton2" are recognised
    /// only when they are the sole entry.
    /// </summary>
    public string[] Sources;


    /// <summary>
    /// One entry yields a mouse-button source or a single-key source. Several entries yield one
    /// key-code source holding every key, so any of them triggers the control; for example
    /// {"W","UpArrow"} gives KeyCodeList [W, UpArrow].
    /// </summary>
    public InputControlSource ConvertSource()
    {
        if (Sources.Length == 1)
        {
            switch (Sources[0])
            {
                case "MouseButton0":
                    return new UnityMouseButtonSource(0);
                case "MouseButton1":
                    return new UnityMouseButtonSource(1);
                case "MouseButton2":
                    return new UnityMouseButtonSource(2);
                default:
                    return new UnityKeyCodeSource(ParseEnum<UnityEngine.KeyCode>(Sources[0]));
            }
        }
        UnityEngine.KeyCode[] keyCodes = new UnityEngine.KeyCode[Sources.Length];
        for (int i = 0; i < Sources.Length; ++i)
        {
            keyCodes[i] = ParseEnum<UnityEngine.KeyCode>(Sources[i]);
        }
        UnityKeyCodeSource source = new UnityKeyCodeSource()
        {
            KeyCodeList = keyCodes
        };
        return source;
    }

    /// <summary>
    /// Enum.Parse is case-sensitive here and throws ArgumentException for a name that is not in the
    /// enum; a non-enum T only logs a warning and returns default(T).
    /// </summary>
    public T ParseEnum<T>(string toParse)
    {
        System.Type type = typeof(T);
        if (!type.IsEnum)
        {
            UnityEngine.Debug.LogWarning(type + " is not an enum");
            return default(T);
        }
        return (T)System.Enum.Parse(type, toParse);
    }

}

/// <summary>
/// TinyJSON builds this from the config file by field name, so Axes and Buttons are the keys the
/// JSON must use.
/// </summary>
public class InputConfig
{
    public InputItem[] Axes;
    public InputItem[] Buttons;

    /// <summary>
    /// Produces one mapping per button in the same order, copying Handle and Target and converting
    /// the sources; the result becomes the profile's ButtonMappings.
    /// </summary>
    public InputControlMapping[] CreateButtonMappings()
    {
        InputControlMapping[] mappings = new InputControlMapping[Buttons.Length];

        for (int i = 0; i < Buttons.Length; ++i)
        {
            InputItem button = Buttons[i];

            mappings[i] = new InputControlMapping() { Handle = button.Handle, Target = button.Target, Source = button.ConvertSource() };
        }

        return mappings;
    }

    /// <summary>
    /// Same conversion as for buttons, but the result feeds AnalogMappings, so each axis item
    /// drives one stick direction.
    /// </summary>
    public InputControlMapping[] CreateAxisMappings()
    {

        InputControlMapping[] mappings = new InputControlMapping[Axes.Length];

        for (int i = 0; i < Axes.Length; ++i)
        {
            InputItem axis = Axes[i];

            mappings[i] = new InputControlMapping() { Handle = axis.Handle, Target = axis.Target, Source = axis.ConvertSource() };
        }

        return mappings;
    }
}

public class KeyboardControls : CustomInputDeviceProfile
{
    public static readonly string KeyboardControlsName = "Keyboard Controls";
    private const string FILE_PATH = "keyboard_controls.json";

    /// <summary>
    /// These defaults are used when the config file is missing or cannot be loaded, and are written
    /// out as the new file. "Cancel" and "Pause" both use Escape, so one press drives Action2 and
    /// Start together.
    /// </summary>
    InputConfig _defaults = new InputConfig()
    {
        Axes = new InputItem[]
        {
            new InputItem()
            {
                Handle = "Move Up",
                Target = InputControlType.LeftStickUp,
                Sources = new string[] { "W", "UpArrow" },
            },
            new InputItem()
            {
                Handle = "Move Down",
                Target = InputControlType.LeftStickDown,
                Sources = new string[] { "S", "DownArrow" }
            },
            new InputItem()
            {
                Handle = "Move Left",
                Target = InputControlType.LeftStickLeft,
                Sources = new string[] { "A", "LeftArrow" }
            },
            new InputItem()
            {
                Handle = "Move Right",
                Target = InputControlType.LeftStickRight,
                Sources = new string[] { "D", "RightArrow" }
            }
        },
        Buttons = new InputItem[]
        {
            new InputItem()
            {
                Handle = "Fire",
                Target = InputControlType.Button19,
                Sources = new string[]
                { "MouseButton0" }
            },
            new InputItem()
            {
                Handle = "Dash",
                Target = InputControlType.RightTrigger,
                Sources = new string[]
                { "MouseButton1" }
            },
            new InputItem()
            {
                Handle = "Interact",
                Target = InputControlType.Action1,
                Sources = new string[] { "Space", "Return", "KeypadEnter" }
            },
            new InputItem()
            {
                Handle = "Gun Swap L",
                Target = InputControlType.LeftBumper,
                Sources = new string[] { "Q" }
            },
            new InputItem()
            {
                Handle = "Gun Swap R",
                Target = InputControlType.RightBumper,
                Sources = new string[] { "E" }
            },
            new InputItem()
            {
                Handle = "Cancel",
                Target = InputControlType.Action2,
                Sources = new string[] { "Escape" }
            },
            new InputItem()
            {
                Handle = "Pause",
                Target = InputControlType.Start,
                Sources = new string[] { "Escape" }
            },
            new InputItem()
            {
                Handle = "Y Key",
                Target = InputControlType.Action4,
                Sources = new string[] { "B" }
            }
        }
    };

    public KeyboardControls()
    {
        Name = KeyboardControlsName;
        Meta = "Mouse and KB";
        SupportedPlatforms = new[]
        {
            "Windows",
            "Mac",
            "Linux",
        };
        Sensitivity = 1.0f;
        LowerDeadZone = 0.0f;

        // Because the config is read in the constructor, edits to the JSON file take effect only
        // when a new profile instance is created.
        InputConfig config = GetConfig();

        ButtonMappings = config.CreateButtonMappings();
        AnalogMappings = config.CreateAxisMappings();
    }

    public InputConfig GetConfig()
    {
        // The path sits under persistentDataPath, which Unity keeps per user and per app across
        // runs.
        string filePath = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, FILE_PATH);

        if (System.IO.File.Exists(filePath))
        {
            string data = System.IO.File.ReadAllText(filePath);

            TinyJSON.Variant json = TinyJSON.JSON.Load(data);
            // If the file exists but TinyJSON returns null, execution falls through and the
            // defaults overwrite that file.
            if (json != null)
            {
                return json.Make<InputConfig>();
            }
        }

        // NoTypeHints leaves type annotations out of the output, and PrettyPrint indents it, so
        // the written file is plain JSON a user can edit.
        string toWrite = TinyJSON.JSON.Dump(_defaults, TinyJSON.EncodeOptions.PrettyPrint | TinyJSON.EncodeOptions.NoTypeHints);
        System.IO.File.WriteAllText(filePath, toWrite);
        return _defaults;
    }
}
