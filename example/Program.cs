using System;
using System.Linq;
using Alsatix.Monocles;
using InControl;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Monocles.Example
{
    // The start: does what the Unity player does. It loads the first scene, runs frames, turns each line typed
    // on standard input into what a player does, and prints what the player would see change (View).
    //   click <Handler>   clicks the shown NGUI button that sends that handler (a disabled one does nothing)
    //   press <Control>   presses a gamepad control (InControl.InputControlType) for a frame
    //   key <KeyCode> [seconds], mouse <x> <y> [<button> [seconds]]   the keyboard and mouse (Scenes.KeyboardInput)
    //   quit              ends
    //   anything else     is typed into the game's console and submitted
    public static class Program
    {
        public static readonly InputDevice Gamepad = new InputDevice("Gamepad");

        // Frames run after each line, for what it starts to settle (0.5 s of game time).
        const int FramesPerLine = 30;

        // The first argument names the scene to start in instead of the first one (e.g. a tester's scene).
        public static void Main(string[] args)
        {
            Start(args.Length > 0 ? args[0] : Scenes.First);
            string line;
            while (!Application.quitRequested && (line = System.Console.ReadLine()) != null)
            {
                Do(line);
            }
            Close();
        }

        // Closing the game as the Unity player does: OnApplicationQuit, then every object is destroyed.
        public static void Close()
        {
            Application.Quit();
            EngineHost.RunFrame();
            EngineHost.Reset();
        }

        public static void Start(string scene = Scenes.First)
        {
            Scenes.RegisterAll();
            if (!InputManager.Devices.Contains(Gamepad))
            {
                InputManager.AttachDevice(Gamepad);
            }
            View.Reset();
            SceneManager.LoadScene(scene);
            Frames(FramesPerLine);
        }

        public static void Do(string line)
        {
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            if (words.Length == 2 && Scenes.PlayerInput(words[0], words[1])) { Frames(FramesPerLine); return; }
            if (words.Length == 2 && Scenes.KeyboardInput(words[0], words[1])) { Frames(FramesPerLine); return; }
            if (words[0] == "quit")
            {
                Application.Quit();
                return;
            }
            if (words[0] == "click" && words.Length == 2)
            {
                var button = UnityEngine.Object.FindObjectsOfType<UIButton>().FirstOrDefault(b => b.onClick.Any(d => d.methodName == words[1]));
                if (button == null)
                {
                    System.Console.WriteLine("no button: " + words[1]);
                }
                else
                {
                    button.SendMessage("OnClick");
                }
            }
            else if (words[0] == "press" && words.Length == 2)
            {
                if (!Enum.TryParse(words[1], true, out InputControlType control))
                {
                    System.Console.WriteLine("no such control: " + words[1]);
                    return;
                }
                Gamepad.SetControl(control, true);
                Frames(1);
                Gamepad.SetControl(control, false);
            }
            else
            {
                var console = UnityEngine.Object.FindObjectOfType<CommandExecutor>();
                if (console == null)
                {
                    System.Console.WriteLine("no console yet");
                    return;
                }
                console.InputField.Submit(line);
            }
            Frames(FramesPerLine);
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count && !Application.quitRequested; i++)
            {
                EngineHost.RunFrame();
                View.Show();
            }
        }
    }
}
