/*
 * Builds a selectable list of screen resolutions and tracks which one is chosen. PopulateList
 * destroys the previous entries and creates one item per resolution from a prefab. It then lets
 * the grid lay them out and selects the entry that matches the current screen resolution. Items
 * report clicks through SetSelection, and HighlightNext and HighlightPrev move the selection one
 * step without wrapping. VideoSettings reads the result through GetSelectedResolution.
 */
using System.Collections.Generic;

namespace Alsatix.Monocles
{
    using UnityEngine;

    public class ResolutionList : UIList
    {
        public GameObject ListRoot;

        public UIGrid Grid;

        public UIScrollView ScrollView;

        public UICenterOnChild Center;

        public GameObject ListItemPrefab;

        /// <summary>
        /// Item objects in display order; index i holds the i-th resolution passed to SetInfo.
        /// </summary>
        public List<GameObject> CurrentListItems;

        public ResolutionListItem CurrentSelection;

        public void PopulateList()
        {
            ScrollView.ResetPosition();

            ClearListIfNeeded();

            var res = GetResolutions();
            foreach (var resolution in res)
            {
                var view = Instantiate(ListItemPrefab);
                view.SetActive(true);
                // Assigning transform.parent keeps the world transform, so local scale and
                // position are reset afterwards to fit the list's space.
                view.transform.parent = ListRoot.transform;
                view.transform.localScale = Vector3.one;
                view.transform.localPosition = Vector3.zero;

                var listItem = view.GetComponent<ResolutionListItem>();
                listItem.SetInfo(this, resolution);
                CurrentListItems.Add(view);
            }
            // Flags the grid to lay out the new children, and the scroll view is reset again to
            // match.
            Grid.repositionNow = true;
            ScrollView.ResetPosition();
            SelectCurrent(res);
        }

        void SelectCurrent(Resolution[] toSearch)
        {
            Resolution curr = Screen.currentResolution;
            // IndexOf compares the Resolution structs by value. If the current resolution is not
            // in the list, the first entry is selected instead.
            int idx = System.Array.IndexOf(toSearch, curr);
            if (idx == -1)
            {
                SelectItem(0);
            }
            else
            {
                SelectItem(idx);
            }
        }

        void SelectItem(int idx)
        {
            Debug.LogFormat("Jump to {0} with count {1}", idx, CurrentListItems.Count);
            SelectAtIndex(idx);
        }

        Resolution[] GetResolutions()
        {
            // In the editor a fixed list is used instead of Screen.resolutions.
            if (Application.isEditor)
            {
                return new Resolution[]
                {
                    new Resolution() {width = 640, height = 480, refreshRate = 30},
                    new Resolution() {width = 800, height = 600, refreshRate = 30},
                    new Resolution() {width = 1280, height = 720, refreshRate = 30},
                    new Resolution() {width = 1920, height = 1080, refreshRate = 30},
                    new Resolution() {width = 2560, height = 1440, refreshRate = 30},
                    new Resolution() {width = 640, height = 480, refreshRate = 60},
                    new Resolution() {width = 800, height = 600, refreshRate = 60},
                    new Resolution() {width = 1280, height = 720, refreshRate = 120},
                    new Resolution() {width = 1920, height = 1080, refreshRate = 120},
                    new Resolution() {width = 2560, height = 1440, refreshRate = 144},
                    new Resolution() {width = 8888, height = 8888, refreshRate = 888},
                };
            }
            else
            {
                return Screen.resolutions;
            }
        }

        void ClearListIfNeeded()
        {
            // The first call only creates the list. Later calls destroy every remaining item
            // object before clearing it, so repopulating does not stack entries.
            if (CurrentListItems == null)
            {
                CurrentListItems = new List<GameObject>();
            }
            else
            {
                for (int i = 0; i < CurrentListItems.Count; ++i)
                {
                    if (CurrentListItems[i] != null)
                    {
                        Destroy(CurrentListItems[i]);
                    }
                }
                CurrentListItems.Clear();
            }
        }

        public Resolution GetSelectedResolution()
        {
            // Falls back to the screen's current resolution when nothing has been selected yet.
            if (CurrentSelection == null)
            {
                return Screen.currentResolution;
            }
            return CurrentSelection.GetInfo();
        }

        /// <summary>
        /// Unhighlights the previous item first, so only one item shows the selected colour, then
        /// centres the view on the new one.
        /// </summary>
        public void SetSelection(ResolutionListItem item)
        {
            if (CurrentSelection != null)
            {
                CurrentSelection.SetSelected(false);
            }
            CurrentSelection = item;
            CurrentSelection.SetSelected(true);
            Center.CenterOn(CurrentSelection.transform);
        }

        public override void SelectAtIndex(int idx)
        {
            var item = CurrentListItems[idx];
            var listItem = item.GetComponent<ResolutionListItem>();
            SetSelection(listItem);
        }

        /// <summary>
        /// Stops at the last item rather than wrapping: with 3 items and item 2 selected, nothing
        /// changes. A selection that is not in the list (index -1) is also left alone.
        /// </summary>
        public override void HighlightNext()
        {
            int i = CurrentListItems.IndexOf(CurrentSelection.gameObject);

            if (i == -1 || i == CurrentListItems.Count - 1)
            {
                return;
            }

            var newItem = CurrentListItems[i + 1].GetComponent<ResolutionListItem>();
            SetSelection(newItem);
        }

        /// <summary>
        /// Mirror of HighlightNext, stopping at index 0.
        /// </summary>
        public override void HighlightPrev()
        {
            int i = CurrentListItems.IndexOf(CurrentSelection.gameObject);

            if (i == -1 || i == 0)
            {
                return;
            }

            var newItem = CurrentListItems[i - 1].GetComponent<ResolutionListItem>();
            SetSelection(newItem);
        }

        public override void ChooseCurrent()
        {
            // do nothing
        }
    }
}
