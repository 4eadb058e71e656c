using System.Collections.Generic;
using InControl;
using UnityEngine;

namespace Alsatix.Monocles
{
    /// <summary>
    /// One player's selector on the character select screen
    /// </summary>
    public class CharacterSelectRegion : MonoBehaviour
    {
        /// <summary>
        /// Shown until a player claims this region
        /// </summary>
        public GameObject JoinPrompt;

        /// <summary>
        /// Shown once the player has picked a character
        /// </summary>
        public GameObject ReadyIndicator;

        /// <summary>
        /// One portrait per selectable character, in the order of the screen's prefab names
        /// </summary>
        public List<GameObject> Characters;

        /// <summary>
        /// Time between two moves while a direction is held
        /// </summary>
        public float MoveDelay = 0.25f;

        int _selected;

        bool _active;

        float _sinceMove;

        public InputDevice Device { get; private set; }

        public bool IsFinished { get; private set; }

        public bool CanMove
        {
            get { return _active && !IsFinished && _sinceMove >= MoveDelay; }
        }

        void Update()
        {
            _sinceMove += Time.deltaTime;
        }

        public void SetEnabled(bool val)
        {
            gameObject.SetActive(val);
        }

        public void Activate(InputDevice device)
        {
            Device = device;
            _active = true;
            _sinceMove = MoveDelay;
            JoinPrompt.SetActive(false);
            ShowSelected();
        }

        public void MoveRight()
        {
            JumpToIndex((_selected + 1) % Characters.Count);
        }

        public void MoveLeft()
        {
            JumpToIndex((_selected + Characters.Count - 1) % Characters.Count);
        }

        public void JumpToIndex(int idx)
        {
            _selected = idx;
            _sinceMove = 0;
            ShowSelected();
        }

        public int GetSelectedIndex()
        {
            return _selected;
        }

        public void SetFinished()
        {
            IsFinished = true;
            ReadyIndicator.SetActive(true);
        }

        void ShowSelected()
        {
            for (int i = 0; i < Characters.Count; i++)
                Characters[i].SetActive(i == _selected);
        }
    }
}
