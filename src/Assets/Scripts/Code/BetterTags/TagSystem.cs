using System.Collections.Generic;
using UnityEngine;

namespace BetterTags {
    public static class TagSystem {
        private static readonly List<Tag> _tags = new List<Tag>();

        internal static void Register(Tag tag) {
            if (!_tags.Contains(tag)) {
                _tags.Add(tag);
            }
        }

        internal static void Unregister(Tag tag) {
            _tags.Remove(tag);
        }

        public static GameObject GameObjectForTag(string tag) {
            foreach (var t in _tags) {
                if (t != null && t.m_tagList.Contains(tag)) {
                    return t.gameObject;
                }
            }
            return null;
        }

        public static List<GameObject> AllGameObjectsForTag(string tag) {
            var found = new List<GameObject>();
            foreach (var t in _tags) {
                if (t != null && t.m_tagList.Contains(tag)) {
                    found.Add(t.gameObject);
                }
            }
            return found;
        }
    }
}
