using UnityEngine;

namespace Alsatix.Monocles
{
    // Base for UI lists that can be navigated entry by entry
    public abstract class UIList : MonoBehaviour
    {
        public abstract void HighlightNext();
        public abstract void HighlightPrev();
        public abstract void ChooseCurrent();
        /// <summary>
        /// Implementations decide how to treat an out-of-range index; OnlineLobbyList ignores it.
        /// </summary>
        public abstract void SelectAtIndex(int idx);
    }
}
