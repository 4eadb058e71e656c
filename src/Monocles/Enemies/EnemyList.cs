/*
 * Asset holding a list of enemy prefabs.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyList : ScriptableObject
{
	public List<GameObject> Prefabs;
}
