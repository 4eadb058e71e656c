using System.Collections.Generic;
using Mapgen.Common;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class LocalMPGameOver : MonoBehaviour
    {
        public List<UILabel> Labels;

        // Shows the gameover label on the proper label
        public void ShowForPlayer(Player p)
        {
            // Labels is indexed by player number, so it needs one label per player number, in
            // player order.
            Labels[p.GetPlayerNumber()].enabled = true;
        }

        // Ressurects the player, restores the label, and sends the player to the starting
        // position of its floor in the current zone
        public void HideForPlayer(Player p)
        {
            Labels[p.GetPlayerNumber()].enabled = false;
            p.Ressurect();

            Zone zone = BetterTags.TagSystem.GameObjectForTag("zone").GetComponent<ZoneObject>().Zone;
            // The floor index is the player's layer minus LEVEL_0_NUMBER; a layer below that gives
            // a negative index and throws.
            Map floor = zone.Floors[p.gameObject.layer - LayerConstants.LEVEL_0_NUMBER];

            // The player is placed one unit right and one unit up from the floor's starting
            // position.
            Vector3 pos = new Vector3(floor.StartingPosition.X + 1, floor.StartingPosition.Y + 1);
            p.TransitionTo(Zone.ToZoneLayer(p.gameObject.layer), pos);
        }
    }
}
