/*
 * Animates one player's entry on a results screen. Start parks the section at StartingPosition
 * with the stats area scaled to zero. SetPlayerInfo tints and fills it, then launches
 * StartSequence, which waits the given delay, slides the section up to y 0, plays the landing
 * sound, bounces the stats area to full size and, for a real player, counts the stats up over 90
 * frames. A null PlayerInfo marks an empty slot: greyed backgrounds, hidden labels and icons, and
 * no counting.
 */
using Auditory;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Alsatix.Monocles
{
    /// <summary>
    /// Links a character key, compared with PlayerInfo.PrefabToUse, to the atlas and sprite name
    /// shown for it.
    /// </summary>
    [Serializable]
    public class CharacterMappings {
        public UIAtlas atlas;
        public string key;
        public string spriteName;
    }

    public class PlayerResultsSection : MonoBehaviour
    {
        public List<UISprite> BackgroundSprites;
        public List<CharacterMappings> Characters;

        public UISprite CharacterSprite;
        public UILabel CoinsLabel;
        public UILabel DeathsLabel;
        public UILabel KillsLabel;
        public string LandingSFX;
        public List<UISprite> StatIcons;

        public Transform StatsSectionTransform;

        public Vector3 StartingPosition = new Vector3(0.0f, -150.0f);

        void Start()
        {
            this.transform.localPosition = StartingPosition;
            this.StatsSectionTransform.localScale = Vector3.zero;
        }

        public void SetPlayerInfo(PlayerInfo pi, float delay)
        {
            // Only update the back with non dead saturation.
            Color c = pi == null ? new Color(0.345f, 0.345f, 0.345f) : Color.white;
            // Empty slots get a grey tint on every background sprite; filled ones are white.
            foreach (UISprite sprite in this.BackgroundSprites)
            {
                sprite.color = c;
            }

            // Hide the words and icons if it doesn't exist.
            if (pi == null)
            {
                this.CharacterSprite.enabled = false;
                this.DeathsLabel.enabled = false;
                this.KillsLabel.enabled = false;
                this.CoinsLabel.enabled = false;
                foreach (UISprite sprite in this.StatIcons)
                {
                    sprite.enabled = false;
                }
            }
            else
            {
                // Update to the correct character
                CharacterMappings mapping = this.GetCharacterMapping(pi.PrefabToUse);
                // GetCharacterMapping returns null for an unknown key, so PrefabToUse needs a
                // matching Characters entry.
                this.CharacterSprite.atlas = mapping.atlas;
                this.CharacterSprite.spriteName = mapping.spriteName;
            }

            this.StartCoroutine(this.StartSequence(pi, delay));
        }

        /// <summary>
        /// This will want to: Show up in whatever way we want, once we're done we should
        /// launch the coroutine that will count up the numbers to make that pop.
        /// </summary>
        /// <returns></returns>
        private IEnumerator StartSequence(PlayerInfo pi, float delay)
        {
            // We should start after our delay expires
            yield return new WaitForSeconds(delay);

            // We can start the main tween sequence now
            GoTweenConfig config = new GoTweenConfig();
            // Only y changes: the target keeps StartingPosition's x and z and sets y to 0, e.g.
            // from (0, -150) up to (0, 0).
            Vector3 pos = this.StartingPosition; pos.y = 0;
            config.localPosition(pos, false).setEaseType(GoEaseType.QuadInOut);
            GoTween tween = Go.to(this.transform, 0.16f, config);
            // Each tween lasts 0.16 seconds and is awaited before the next step, so the sound
            // plays only after the slide lands.
            yield return this.StartCoroutine(tween.waitForCompletion());

            // Play a sound once we're at the point where the result bar should appear
            Catalog<SoundEffect>.GetEntryByName(this.LandingSFX).PlayAtPosition(Vector3.zero, 1.0f);

            // We animate our scale to 100%
            config = new GoTweenConfig();
            config.scale(Vector3.one, false).setEaseType(GoEaseType.BounceOut);
            tween = Go.to(this.StatsSectionTransform, 0.16f, config);
            yield return this.StartCoroutine(tween.waitForCompletion());

            if (pi != null)
            {
                yield return this.StartCoroutine(this.StartCounting(pi));
            }
        }

        private CharacterMappings GetCharacterMapping(string key)
        {
            foreach (CharacterMappings mapping in this.Characters)
            {
                if (mapping.key == key)
                {
                    return mapping;
                }
            }
            return null;
        }

        private IEnumerator StartCounting(PlayerInfo pi)
        {
            int frames = 90;

            int deathCount = 0;
            int killCount = 0;
            int coinCount = 0;

            // Each increment is the total divided by 90, truncated, but never below 1, so small
            // totals tick up by one per frame.
            int deathInc = Mathf.Max((int)((float)pi.Deaths / frames), 1);
            int killInc = Mathf.Max((int)((float)pi.Kills / frames), 1);
            int coinsInc = Mathf.Max((int)((float)pi.CurrentLevelCoins / frames), 1);
            for (int i = 0; i < frames; ++i)
            {
                // Clamp stops each counter at its total, e.g. 3 kills reach 3 on the third frame
                // and stay there.
                deathCount = Mathf.Clamp(deathCount + deathInc   , 0, pi.Deaths);
                killCount = Mathf.Clamp(killCount + killInc      , 0, pi.Kills);
                coinCount = Mathf.Clamp(coinCount + coinsInc     , 0, pi.CurrentLevelCoins);

                this.DeathsLabel.text = deathCount.ToString();
                this.KillsLabel.text  = killCount.ToString();
                this.CoinsLabel.text  = coinCount.ToString();

                yield return new WaitForEndOfFrame();
            }

            // Update to final value
            this.DeathsLabel.text = pi.Deaths.ToString();
            // Truncated increments can fall short, e.g. 1000 coins step by 11 and reach only 990,
            // so the exact totals are written at the end.
            this.KillsLabel.text = pi.Kills.ToString();
            this.CoinsLabel.text = pi.CurrentLevelCoins.ToString();
        }
    }
}
