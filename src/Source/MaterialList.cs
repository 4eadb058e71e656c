/*
 * A Unity asset holding an editable list of materials.
 */
using System.Collections.Generic;

using TinyJSON;

using UnityEngine;

public class MaterialList : ScriptableObject
{
	public List<Material> Materials;
}
