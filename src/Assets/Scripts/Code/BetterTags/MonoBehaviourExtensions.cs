using UnityEngine;

namespace BetterTags {
    public static class MonoBehaviourExtensions {
        public static void AddTag(this GameObject go, string tag) {
            var t = go.GetComponent<Tag>();
            if (t == null) {
                t = go.AddComponent<Tag>();
            }
            t.AddTag(tag);
        }

        public static bool HasTag(this GameObject go, string tag) {
            var t = go.GetComponent<Tag>();
            return t != null && t.m_tagList.Contains(tag);
        }

        public static bool HasTag(this Component c, string tag) {
            return c.gameObject.HasTag(tag);
        }

        // The first tag given to the object
        public static string GetPrimaryTag(this GameObject go) {
            var t = go.GetComponent<Tag>();
            return t != null && t.m_tagList.Count > 0 ? t.m_tagList[0] : null;
        }
    }
}
