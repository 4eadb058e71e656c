/*
 * Fills one row of an online player list: SetData writes the name, yellow for the owner and white
 * otherwise, plus the ping as text like "42ms"; Clear blanks both labels.
 */
using System;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class OnlinePlayerInfo : MonoBehaviour
    {
        public UILabel PlayerName;
        public UILabel PlayerPing;


        public void SetData(string playerName, bool isOwner, int ping)
        {
            PlayerName.text = playerName;
            PlayerName.color = isOwner ? Color.yellow : Color.white;
            PlayerPing.text = string.Format("{0}ms", ping);
        }

        public void Clear()
        {
            this.PlayerName.text = String.Empty;
            this.PlayerPing.text = String.Empty;
        }

    }
}
