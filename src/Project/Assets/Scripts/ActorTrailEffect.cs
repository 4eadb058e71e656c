/*
 * Draws an afterimage trail behind an actor by recycling a fixed ring of ActorTrailSprite objects.
 * Update first advances every active pooled sprite. While the trail is visible, it also stamps the
 * next sprite in the ring at a steady rate. Each stamp copies the current sprite, position and,
 * optionally, rotation of the source. The source is the explicit Renderer when UseExplicitRenderer
 * is set and the Parent actor otherwise, and GetPosition, GetSprite and GetRotation all follow
 * that same choice.
 */
using UnityEngine;
using System.Collections.Generic;

using Auditory;

namespace Alsatix.Monocles {
    public class ActorTrailEffect : MonoBehaviour
    {

        private int _idx = 0;
        private float _sinceLast = 0;

        private bool _visible = false;

        public bool InheritRotation = false;
        public string InitiationSound;
        public Actor Parent = null;
        public bool PlayOnStart = false;
        public SpriteRenderer Renderer;
        public List<ActorTrailSprite> Sprites = null;
        public float TimePerSprite = .02f;
        public bool UseExplicitRenderer = false;

        private void Start()
        {
            if (PlayOnStart)
            {
                SetVisible(true);
            }
        }

        public void SetVisible(bool val)
        {
            _visible = val;
            // The sound plays only when the trail is switched on and a name is set, and it replays
            // on every SetVisible(true) call, even if the trail is already visible.
            if (val && !string.IsNullOrEmpty(InitiationSound)) {
                var effect = Catalog<SoundEffect>.GetEntryByName(InitiationSound);
                effect.PlayAtPosition(GetPosition(), 1f);
            }
        }

        public Vector3 GetPosition()
        {
            // Whichever source the flag selects must be assigned, because the other one is never
            // consulted.
            if (UseExplicitRenderer) {
                return Renderer.transform.position;
            }

            return Parent.transform.position;
        }

        public Sprite GetSprite()
        {
            if (UseExplicitRenderer) {
                return Renderer.sprite;
            }

            return Parent.Renderer.sprite;
        }

        public Quaternion GetRotation() {
            if (UseExplicitRenderer) {
                return Renderer.transform.rotation;
            }

            return Parent.transform.rotation;
        }

        private void Update()
        {
            // Pooled sprites keep updating while the trail is hidden, so afterimages already
            // placed still fade out after SetVisible(false).
            for (int i = 0; i < Sprites.Count; i++)
            {
                if (Sprites[i].IsFinished())
                    continue;

                Sprites[i].UpdateTrail();
            }

            if (!_visible)
                return;

            _sinceLast += Time.deltaTime;
            // At most one sprite is stamped per frame, and the leftover time carries over. For
            // example, with 0.02 per sprite and a 0.05 frame, one sprite is stamped and the next
            // frame starts at 0.03, so it stamps again at once.
            if (_sinceLast > TimePerSprite)
            {
                _sinceLast -= TimePerSprite;
                // Each sprite lives TimePerSprite times (Count - 1). With 5 sprites at 0.02 that
                // is 0.08 s, so a sprite is just finishing when the index wraps back to it.
                ActivateSprite(_idx, TimePerSprite * (Sprites.Count - 1));
                _idx = (_idx + 1) % Sprites.Count;
            }
        }

        private void ActivateSprite(int idx, float time)
        {
            ActorTrailSprite s = Sprites[idx];

            s.Renderer.sprite = GetSprite();
            s.ShowForDuration(GetPosition(), time, 1);
            if (InheritRotation) {
                s.transform.rotation = GetRotation();
            }

            // This is an exact type match, so only an actor whose runtime type is exactly Player
            // gets its colour palette copied onto the afterimage material.
            if (Parent != null && Parent.GetType() == typeof(Player)) {
                var player = Parent as Player;
                s.Renderer.material.SetTexture("_PaletteImage", player.GetPlayerColorPalette());
            }
        }

    }
}
