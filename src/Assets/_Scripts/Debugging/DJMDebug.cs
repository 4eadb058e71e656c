/*
 * Turns the DJMViewer components and their renderers on or off for the four objects tagged
 * djm_player_0 through djm_player_3.
 */
using UnityEngine;

using BetterTags;




public class DJMDebug : MonoBehaviour {




  public static void ShowDebugGraphs(bool val) {
    for (var i = 0; i < 4; i++) {
      var go = TagSystem.GameObjectForTag("djm_player_" + i);
      var viewer = go.GetComponent<DJMViewer>();

      viewer.enabled = val;
      viewer.GetComponent<Renderer>().enabled = val;
    }
  }
}
