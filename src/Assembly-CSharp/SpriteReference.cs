/*
 * Names an image inside a mod. The sprite name is the file name without its extension, and the
 * pivot defaults to the centre, so mod "base" with "img/hero.png" gives the qualified name
 * "base-hero".
 */
using System;
using System.IO;
using UnityEngine;


[Serializable]
public class SpriteReference
{
	public String ImagePath;
    public String Mod;
	public Vector2 Pivot;
	public Sprite Sprite;
	public String SpriteName;

	public SpriteReference(String mod, String path) : this(mod, path, new Vector2(0.5f, 0.5f))
    {
    }

    public SpriteReference(String mod, String path, Vector2 pivot)
    {
        Mod = mod;
        ImagePath = path;
        SpriteName = Path.GetFileNameWithoutExtension(path);
        Sprite = null;
        Pivot = pivot;
    }

    public String GetQualifiedName()
    {
        return String.Format("{0}-{1}", Mod, SpriteName);
    }
}
