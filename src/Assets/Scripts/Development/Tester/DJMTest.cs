/*
 * Builds a hub map with fresh random generators, wraps it in a DijkstraMap, and computes its
 * weights outward from the map's starting position.
 */
using UnityEngine;
using System;
using Alsatix.Monocles;

public class DJMTest : MonoBehaviour
{
	DijkstraMap dm;
	Mapgen.Common.Map m;

	void Start() {
		HubBuilder hub = new HubBuilder(new System.Random(), new System.Random(), null);
		m = hub.Build(true, null, null, 0, null, 4);

		dm = new DijkstraMap(m);

		dm.UpdateWeights(m.StartingPosition.X, m.StartingPosition.Y);
	}

	// Update is called once per frame
	void Update () {
		
	}
}
