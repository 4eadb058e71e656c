/*
 * Holds a serializable list of character entries and looks them up by Id. FindPrefab delegates to
 * GetAllInfo and returns that entry's Prefab, or null when no entry has the Id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Alsatix.Monocles
{
    [System.Serializable]
    public class CharacterCatalogEntry
    {
        public UIAtlas CharacterSelectAtlas;

        [Multiline(2)] [Header("Character Select Info")]
        public string CharacterSelectName;

        public UIAtlas CharacterSelectOutlineAtlas;
        public string CharacterSelectOutlineSprite;
        public string CharacterSelectSprite;

        public string Id;
        public GameObject Prefab;
        public Sprite SampleSprite;
        public Texture[] Palettes;
    }

    public class CharacterCatalog : ScriptableObject
    {
        public List<CharacterCatalogEntry> Entries;

        public GameObject FindPrefab(string id)
        {
            var entry = GetAllInfo(id);
            if (entry == null)
            {
                return null;
            }

            return entry.Prefab;
        }

        /// <summary>
        /// Scans Entries in list order and returns the first match, so when two entries share an Id
        /// the later one is never found.
        /// </summary>
        public CharacterCatalogEntry GetAllInfo(string id)
        {
            foreach (var e in Entries)
            {
                if (e.Id == id)
                {
                    return e;
                }
            }

            return null;
        }
    }
}
