using System.Collections.Generic;
using UnityEngine;

namespace BetterTags {
    public class Tag : MonoBehaviour {
        public List<string> m_tagList = new List<string>();

        private void Awake() {
            TagSystem.Register(this);
        }

        private void OnDestroy() {
            TagSystem.Unregister(this);
        }

        public void AddTag(string tag) {
            if (!m_tagList.Contains(tag)) {
                m_tagList.Add(tag);
            }
            TagSystem.Register(this);
        }

        public void RemoveTag(string tag) {
            m_tagList.Remove(tag);
        }
    }
}
