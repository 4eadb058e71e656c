using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class PauseMenu : MonoBehaviour
    {
        public GameObject Root;
        public FocusManager FocusMgr;

        /// <summary>
        /// _sinceChange counts real seconds since the last SetVisible. _last is the previous
        /// realtime sample used by GetDeltaTime.
        /// </summary>
        private float _sinceChange;
        private float _last;
        public float DelayOnChange = 0.3f;
        bool _canChangeVisibility = true;

        /// <summary>
        /// Calls are dropped until DelayOnChange real seconds have passed since the previous
        /// change, so repeated calls inside that window can't toggle the menu again.
        /// </summary>
        public void SetVisible(bool val)
        {
            if (!this._canChangeVisibility)
            {
                return;
            }

            this.Root.SetActive(val);

            if (val)
            {
                this.FocusMgr.ResetState();
            }

            // I know that technically whoever did the pausing should be able to unpause,
            // but only the 'host' can pause multiplayer games in the first place
            if (!NetworkManager.IsNetworkedGame)
            {
                // Only single-player games freeze scaled time while paused.
                Time.timeScale = val ? 0.0f : 1.0f;
            }

            this._sinceChange = 0.0f;
            this._canChangeVisibility = false;
        }

        public bool IsVisible()
        {
            return this.Root.activeSelf;
        }

        public void OnQuit()
        {
            // For networked games, legacy code will automatically shut everything down, but doesn't
            // have a clean way of returning back to the menu screen
            if (NetworkManager.IsNetworkedGame)
            {
                NetworkManager.Instance.LeaveActiveSession();
            }

            // Time is restored before loading so the next scene doesn't start with timeScale at 0.
            Time.timeScale = 1.0f;
            NetworkManager.LoadLevel("title_screen");
        }

        public void OnResume()
        {
            this.SetVisible(false);
        }

        /// <summary>
        /// This uses realtimeSinceStartup rather than Time.deltaTime. While paused timeScale is 0,
        /// and a scaled delta would keep the cooldown from ever ending.
        /// </summary>
        void Update()
        {
            float frameTime = this.GetDeltaTime();
            if (!this._canChangeVisibility)
            {
                this._sinceChange += frameTime;
                if (this._sinceChange >= this.DelayOnChange)
                {
                    this._canChangeVisibility = true;
                }
            }
        }

        float GetDeltaTime()
        {
            float curr = Time.realtimeSinceStartup;
            float delta = curr - this._last;
            this._last = curr;

            return delta;
        }
    }
}
