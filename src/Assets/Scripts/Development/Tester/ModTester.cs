using UnityEngine;
using Alsatix.Monocles;

namespace Alsatix.Monocles
{
	/// <summary>
	/// Loads all mods once at scene start. Nothing else happens here.
	/// </summary>
	public class ModTester : MonoBehaviour
	{
	    // Use this for initialization
	    void Start () {
	        ModLoader.LoadAllMods();
	    }

	    // Update is called once per frame
	    void Update () {
	    }
	}
}
