/*
 * Animates the zone map between levels. Start draws every zone up to the current one as revealed
 * and parks a zero-scaled blimp on the current zone. After a network level load, the responsible
 * peer starts StartTransition, which grows the blimp, reveals the next zone, flies the blimp
 * there, shrinks it, advances the zone and loads the next game scene. The reveal and the flight
 * read CurrentZoneIndex + 1, so they must run before CallAdvanceZone.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class MapUI : NetworkedComponent
    {
        public MapBlimp Blimp;
        public Transform BlimpStartingPosition;
        public List<MapZoneElement> Elements;

        // Use this for initialization
        void Start()
        {
            int currentZone = PersistentGameInfo.Instance.CurrentZoneIndex;

            // Zones 0 through currentZone are shown. A current index of -1 hides every zone and
            // leaves the blimp unplaced.
            for (int i = 0; i <= currentZone; ++i)
            {
                Elements[i].HiddenVersion.color = Color.clear;
                Elements[i].Nameplate.transform.localScale = Vector3.one;
            }

            for (int i = currentZone + 1; i < Elements.Count; ++i)
            {
                Elements[i].HiddenVersion.color = Color.black;
                Elements[i].Nameplate.transform.localScale = Vector3.zero;
            }

            if (currentZone >= 0)
            {
                Blimp.transform.position = Elements[currentZone].transform.position;
                // Scale zero keeps the blimp invisible until ShowBlimp tweens it up to 1.
                Blimp.transform.localScale = Vector3.zero;
            }
        }

        void OnNetworkLoadedLevel()
        {
            Debug.Log("OnNetworkLoadedLevel");
            if (NetworkManager.ResponsibleForObject(NetworkObj))
            {
                CallStartTransition();
            }
        }

        private void CallStartTransition()
        {
            Debug.Log("In CallStartTransition");
            // In a networked game only the server sends the RPC, to all peers, so every client
            // plays the same transition. A local game just runs the coroutine.
            if (NetworkManager.IsNetworkedGame)
            {
                if (NetworkManager.IsServer)
                {
                    Debug.Log("Calling StartTransition RPC");
                    Rpc("StartTransition", SendOptions.All);
                }
            }
            else
            {
                StartCoroutine(StartTransition());
            }
        }

        [ServerRpc]
        IEnumerator StartTransition()
        {
            Debug.Log("Starting map transition");
            yield return StartCoroutine(ShowBlimp());

            yield return StartCoroutine(ShowNewZone());

            yield return StartCoroutine(SendBlimpToZone());
            yield return StartCoroutine(HideBlimp());

            // Advancing after the animations keeps CurrentZoneIndex + 1 pointing at the zone being
            // revealed.
            PersistentGameInfo.Instance.CallAdvanceZone();

            yield return new WaitForSeconds(.5f);

            // Load the new zone
            string toLoad = null;
            // Only the NetworkMP and LocalMP game types map to a scene name here.
            switch (PersistentGameInfo.Instance.GameType)
            {
                case GameType.NetworkMP:
                    toLoad = "multiplayer_game";
                    break;
                case GameType.LocalMP:
                    toLoad = "local_multiplayer";
                    break;
            }

            NetworkManager.LoadLevel(toLoad);
        }

        // Shows the blimp at the starting position (Which is the current zone)
        private IEnumerator ShowBlimp()
        {
            var config = new GoTweenConfig();
            config.scale(1f).setEaseType(GoEaseType.ElasticInOut);
            var tween = Go.to(Blimp.transform, .33f, config);
            yield return StartCoroutine(tween.waitForCompletion());
        }

        private IEnumerator HideBlimp()
        {
            var config = new GoTweenConfig();
            config.scale(0f).setEaseType(GoEaseType.ElasticInOut);
            var tween = Go.to(Blimp.transform, 1.2f, config);
            yield return StartCoroutine(tween.waitForCompletion());
            
        }

        // Fades in the zone
        private IEnumerator ShowNewZone()
        {
            // A next element must exist, so CurrentZoneIndex + 1 must be below Elements.Count.
            int newZone = PersistentGameInfo.Instance.CurrentZoneIndex + 1;

            // First reveal the map
            var blackToColor = new GoTweenConfig();
            blackToColor.colorProp("color", Color.clear).setEaseType(GoEaseType.QuadInOut);

            var tween = Go.to(Elements[newZone].HiddenVersion, 1f, blackToColor);

            var scaleOut = new GoTweenConfig();
            scaleOut.scale(Vector3.one).setEaseType(GoEaseType.ElasticInOut).setDelay(.33f);

            Go.to(Elements[newZone].Nameplate.transform, .66f, scaleOut);
            // Only the colour fade is awaited. The nameplate tween is delayed 0.33 s and lasts
            // 0.66 s, so it ends at about the same moment as the 1 s fade.
            yield return StartCoroutine(tween.waitForCompletion());
        }

        // Make the blimp fly toward the new element
        private IEnumerator SendBlimpToZone()
        {
            int newZone = PersistentGameInfo.Instance.CurrentZoneIndex + 1;

            var config = new GoTweenConfig();
            config.position(Elements[newZone].transform.position).setEaseType(GoEaseType.QuadInOut);

            float totalTime = 2;
            var tween = Go.to(Blimp.transform, totalTime, config);

            float time = 0;
            // Bobs the sprite while its parent moves. The loop stops 0.3 s before the 2 s tween
            // ends, and the sine argument spans 0 to 10π over those 1.7 s, giving five full
            // up-and-down cycles of height 1 in local units.
            while (time <= totalTime - .3f)
            {
                var pos = Blimp.Sprite.transform.localPosition;
                pos.y = Mathf.Sin(time * 10 * Mathf.PI / (totalTime - .3f));
                Blimp.Sprite.transform.localPosition = pos;
                time += Time.deltaTime;
                yield return null;
            }

            yield return StartCoroutine(tween.waitForCompletion());
        }
    }
}
