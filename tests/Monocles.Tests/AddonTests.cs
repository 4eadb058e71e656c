using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alsatix.Monocles;
using InControl;
using UnityEngine;
using Xunit;

namespace Monocles.Tests
{
    [Collection("Engine")]
    public class AddonTests
    {
        const float Frame = 0.0625f;

        [Fact]
        public void HighlightTweenReachesEndThenStartsAgainOnceComplete()
        {
            EngineHost.Reset();
            var highlight = new GameObject("highlight").AddComponent<CharacterSelectUIHighlight>();
            highlight.DelayTime = 2 * Frame;
            highlight.TransitionTime = 8 * Frame;
            highlight.EndPosition = new Vector3(3, 0, 0);

            EngineHost.RunFrames(6, Frame);
            float halfway = highlight.transform.localPosition.x;
            EngineHost.RunFrames(4, Frame);
            float end = highlight.transform.localPosition.x;
            EngineHost.RunFrames(2, Frame);

            Assert.InRange(halfway, 1f, 2f);
            Assert.Equal(3f, end);
            Assert.InRange(highlight.transform.localPosition.x, 0f, 0.5f);
        }

        [Fact]
        public void UVScrollerScrollsOnlyTheAxisThatHasASpeed()
        {
            EngineHost.Reset();
            var scroller = new GameObject("scroller").AddComponent<TextureUVScroller>();
            scroller.ToScroll = scroller.gameObject.AddComponent<UITexture>();
            scroller.Speed = new Vector2(4f, 0f);
            scroller.AlphaSpeed = 1f;
            scroller.AlphaCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));

            EngineHost.RunFrames(2, Frame);

            Assert.Equal(2 * Frame / 4f, scroller.ToScroll.uvRect.x, 5);
            Assert.Equal(0f, scroller.ToScroll.uvRect.y);
        }

        class ClickCounter : MonoBehaviour
        {
            public int Count;

            public void Clicked()
            {
                Count++;
            }
        }

        [Fact]
        public void HeldActionOnLastUsedPadClicksFocusedButtonOnce()
        {
            EngineHost.Reset();
            var pad = new InputDevice("pad");
            InputManager.AttachDevice(pad);
            try
            {
                var button = new GameObject("button");
                var clicks = button.AddComponent<ClickCounter>();
                button.AddComponent<UIButton>().onClick.Add(new EventDelegate(clicks, "Clicked"));
                button.AddComponent<ButtonFocusHandler>();
                var item = button.AddComponent<ButtonFocusItem>();
                item.Target = button;
                item.Button = button.GetComponent<UIButton>();
                var focus = new GameObject("focus").AddComponent<FocusManager>();
                focus.FocusList = new FocusList { Items = new List<FocusItem> { item } };

                pad.SetControl(InputControlType.Action1, true);
                EngineHost.RunFrames(3);

                Assert.Equal(1, clicks.Count);
                Assert.Same(pad, InputManager.ActiveDevice);
            }
            finally
            {
                InputManager.DetachDevice(pad);
            }
        }

        [Fact]
        public void KeyboardControlsWriteTheirDefaultsAndReadBackTheEditedFile()
        {
            Application.persistentDataPath = Directory.CreateTempSubdirectory("monocles-addons").FullName;
            new KeyboardControls();
            string path = Path.Combine(Application.persistentDataPath, "keyboard_controls.json");
            File.WriteAllText(path, File.ReadAllText(path).Replace("\"Space\"", "\"F\""));

            var interact = new KeyboardControls().ButtonMappings.First(m => m.Target == InputControlType.Action1);

            Assert.Equal(new[] { KeyCode.F, KeyCode.Return, KeyCode.KeypadEnter }, ((UnityKeyCodeSource)interact.Source).KeyCodeList);
        }
    }
}
