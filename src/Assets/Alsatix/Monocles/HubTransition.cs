/*
 * Drives a hub door that takes the whole party into a zone. Players inside the trigger are tracked
 * in _activeSet. Once their count equals the active player count (and, online, this peer is
 * responsible for the object), Update starts the transition. The transition freezes those players,
 * waits for the camera iris to close, records the zone and loads the scene that fits the game
 * type. In networked games the start and load steps go out by RPC to all peers, and only the
 * server sends zone info.
 */
using System.Collections;
using System.Collections.Generic;
using Alsatix.Monocles;
using UnityEngine;
using BetterTags;
using Alsatix.Networking;

namespace Alsatix.Monocles
{
public class HubTransition : MonocleBehavior
{

    public bool IsLocked;
    public SpriteRenderer LockedSprite;
    public SpriteRenderer NotifierSprite;
    public SpriteRenderer BaseSprite;
    public string ZoneToLoad;
    public Sprite[] UnknownSprites;
    private bool _transitioning;
    /// <summary>
    /// Static, so it is shared by every door, and consecutive unknown doors cycle through
    /// UnknownSprites.
    /// </summary>
    private static int _nextUnknownSprite = 0;

    //Cache info for enter/exit behavior
    private readonly List<Player> _activeSet = new List<Player>();

    void OnTriggerEnter(Collider c)
    {
        if (IsLocked || _transitioning)
        {
            return;
        }
        HandleEnterLogic(c);
    }

    /// <summary>
    /// Drops players who leave, so the count in Update covers only those still inside.
    /// </summary>
    private void OnTriggerExit(Collider c)
    {
        if (IsLocked)
        {
            return;
        }

        Player p = c.GetComponent<Player>();
        if (_activeSet.Contains(p))
        {
            _activeSet.Remove(p);
        }
    }

    /// <summary>
    /// Players already in a transition are not counted.
    /// </summary>
    private void HandleEnterLogic(Collider c)
    {
        var player = c.GetComponent<Player>();
        if (player != null && !player.InTransition)
        {
            _activeSet.Add(player);
        }
    }

    /// <summary>
    /// Only LocalMP and NetworkMP load a scene; any other GameType sets the zone and loads nothing.
    /// </summary>
    private void TransitionToZone()
    {
        var pgi = PersistentGameInfo.Instance;
        pgi.CallSetCurrentZone(ZoneToLoad);

        switch (pgi.GameType)
        {
            case GameType.LocalMP:
                CallLoadLevel("local_multiplayer");
                break;
            case GameType.NetworkMP:
                CallLoadLevel("multiplayer_game");
                break;
        }
    }

    /// <summary>
    /// _transitioning is set first so that Update and OnTriggerEnter stop acting while the iris
    /// closes.
    /// </summary>
    private void CallStartTransition()
    {
        _transitioning = true;
        if (NetworkManager.IsNetworkedGame)
        {
            Rpc("StartTransition", SendOptions.All);
        }
        else
        {
            StartCoroutine(StartTransition());
        }
    }

    [ServerRpc]
    protected IEnumerator StartTransition()
    {
        // Freezes every tracked player and makes their rigidbody kinematic so they stay put during
        // the fade.
        foreach (Player player in _activeSet)
        {
            player.Paused = true;
            player.GetComponent<Rigidbody>().isKinematic = true;
            player.FreezeMovement();
        }

        var iris = TagSystem.GameObjectForTag("iris").GetComponent<CameraIrisEffect>();
        yield return iris.DoTransitionOut();
        TransitionToZone();
    }

    public void CallLoadLevel(string toLoad)
    {
        if (NetworkManager.IsNetworkedGame)
        {
            Rpc("HubTransitionLoadLevel", SendOptions.All, toLoad);
        }
        else
        {
            HubTransitionLoadLevel(toLoad);
        }
    }

    [ServerRpc]
    protected void HubTransitionLoadLevel(string toLoad)
    {
        NetworkManager.LoadLevel(toLoad);
    }

    /// <summary>
    /// On a networked client this does nothing: the server broadcasts the info, and offline it is
    /// applied directly.
    /// </summary>
    public void CallSetInfo(string toLoad, bool isLocked)
    {
        if (NetworkManager.IsNetworkedGame)
        {
            if (NetworkManager.IsServer)
            {
                Rpc("SetInfo", SendOptions.All, toLoad, isLocked);
            }
        }
        else
        {
            SetInfo(toLoad, isLocked);
        }
    }

    [ServerRpc]
    private void SetInfo(string toLoad, bool isLocked)
    {
        // Unknown doors are always locked but show no lock sprite, and each takes the next
        // UnknownSprites image. With three sprites, four unknown doors get images 0, 1, 2 and then
        // 0 again.
        if (toLoad == "unknown")
        {
            ZoneToLoad = toLoad;
            IsLocked = true;
            LockedSprite.enabled = false;

            BaseSprite.sprite = UnknownSprites[_nextUnknownSprite];
            ++_nextUnknownSprite;
            _nextUnknownSprite %= UnknownSprites.Length;
        }
        else 
        {
            ZoneToLoad = toLoad;
            IsLocked = isLocked;
            LockedSprite.enabled = isLocked;

            // A known zone takes its door sprite from the zone catalog entry with that name.
            var info = CatalogManager.Instance.ZoneCatalog.ZoneInfoForName(toLoad);

            BaseSprite.sprite = info.LevelSprite;
        }
    }

    void Update()
    {
        if (_transitioning) return;

        NotifierSprite.enabled = !IsLocked && _activeSet.Count > 0;
        // Fires only when every active player stands in the door, so one player alone cannot move
        // the party.
        var authority = _activeSet.Count == PersistentGameInfo.Instance.GetActivePlayerCount();
        if (NetworkManager.IsNetworkedGame)
        {
            authority = authority && NetworkManager.ResponsibleForObject(NetworkObj);
        }

        if (authority)
        {
            CallStartTransition();
        }
    }
}
}
