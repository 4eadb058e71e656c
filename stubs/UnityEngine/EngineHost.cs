// Stand-in for the Unity engine: host-side API of the stand-in (what the Unity editor/player does itself).
// Unity has no such API: a host program or a test uses it to register what each scene name builds,
// create prefabs, run frames, press keys and move the mouse.
using System;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>Registers what loading <paramref name="name"/> builds; the GameObjects it creates wake (Awake, OnEnable) once it returns.</summary>
        public static void RegisterScene(string name, Action build) { Engine.Scenes[name] = build; }

        /// <summary>A GameObject outside any scene, as a prefab asset: never updated, copied by Instantiate. Parent children to it before adding their components.</summary>
        public static GameObject CreatePrefab(string name) => new GameObject(name) { _prefab = true };

        /// <summary>Runs one frame: a pending scene load, Start, FixedUpdate, rigidbody motion, trigger/collision messages, Update, coroutines, LateUpdate, end-of-frame coroutines, due Destroys, and OnApplicationQuit once Application.Quit() was called.</summary>
        public static void RunFrame(float deltaTime = 1f / 60f) { Engine.RunFrame(deltaTime); }

        public static void RunFrames(int count, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < count && !Application.quitRequested; i++) Engine.RunFrame(deltaTime);
        }

        /// <summary>Presses (and holds) a key: Input.GetKeyDown is true during the next frame.</summary>
        public static void KeyDown(KeyCode key) { Input.Press(key); }
        public static void KeyUp(KeyCode key) { Input.Release(key); }

        /// <summary>Moves the pointer to (x, y) in screen pixels; its buttons are the keys KeyCode.Mouse0 (left), Mouse1 (right), Mouse2.</summary>
        public static void MoveMouse(float x, float y) { Input.mousePosition = new Vector3(x, y, 0f); }

        /// <summary>Destroys every object (prefabs too), forgets registered scenes and resets Time and Input (for tests).</summary>
        public static void Reset() { Engine.Reset(); }
    }
}
