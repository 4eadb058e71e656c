/*
 * Holds a generated Map together with the root objects that its props, effects and enemies are
 * placed under.
 */
using Mapgen.Common;
using UnityEngine;

namespace Alsatix.Monocles
{
	public class MapObject : MonocleBehavior
	{
		public Map Map;
		public GameObject PropRoot;
		public GameObject EffectRoot;
		public GameObject EnemyRoot;
	}
}
