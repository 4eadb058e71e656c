using System;
using System.Globalization;
using UnityEngine;

namespace Monocles.Example
{
    public static partial class Scenes
    {
        // What a keyboard and mouse player does: "key <KeyCode> [seconds]" presses a key (Unity's KeyCode name) for a
        // frame, or holds it that long; "mouse <x> <y> [<button> [seconds]]" moves the pointer to (x, y) in screen pixels
        // and presses a button (0 left, 1 right, 2 middle) for a frame or that long. False when the line is neither.
        public static bool KeyboardInput(string verb, string rest)
        {
            if (verb != "key" && verb != "mouse")
            {
                return false;
            }
            string[] args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            int at = verb == "key" ? 1 : 3;
            float x = 0f, y = 0f, seconds = 1f / 60f;
            KeyCode key = KeyCode.None;
            bool ok = verb == "key"
                ? Enum.TryParse(args[0], true, out key) && key != KeyCode.None
                : args.Length >= 2 && Number(args[0], out x) && Number(args[1], out y)
                    && (args.Length < 3 || (int.TryParse(args[2], out int button) && button >= 0 && button <= 6 && (key = KeyCode.Mouse0 + button) != KeyCode.None));
            if (!ok || (args.Length > at && !Number(args[at], out seconds)))
            {
                System.Console.WriteLine("usage: key <KeyCode> [seconds] | mouse <x> <y> [<button> [seconds]]");
                return true;
            }
            if (verb == "mouse")
            {
                EngineHost.MoveMouse(x, y);
            }
            if (key != KeyCode.None)
            {
                EngineHost.KeyDown(key);
                Program.Frames(Math.Max(1, (int)(seconds * 60f)));
                EngineHost.KeyUp(key);
            }
            return true;
        }

        static bool Number(string text, out float value)
        {
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
