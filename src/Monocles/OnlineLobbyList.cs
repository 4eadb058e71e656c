/*
 * Keeps one row object per lobby in _children, in display order, with friends' games moved ahead
 * of the rest. ShowMatches rebuilds every row. UpdateMatch and RemoveLobby each change only rows
 * found by lobby Id. The selection is stored as a Lobby in SelectedMatch and looked up again by Id
 * whenever a row or index is needed. Step-by-step navigation moves along _children and stops at
 * the ends without wrapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles
{
    // Displays the list of online games to join. Only does UI things; logic for joining a
    // lobby is done elsewhere.
    public class OnlineLobbyList : UIList
    {
        public OnlineLobbyUI Parent;
        public GameObject MatchRowPrefab;
        public Transform ListContentParent;
        public UICenterOnChild Center;

        public Lobby SelectedMatch;

        /// <summary>
        /// Row order here matches the grid order, which the index-based navigation relies on.
        /// </summary>
        private List<GameObject> _children;
        public UIGrid Grid;
        public UIButton JoinButton;

        private void Awake()
        {
            // Created in Awake so the list exists before ShowMatches or any lookup runs.
            _children = new List<GameObject>();
        }

        private void Update()
        {
            // Joining needs a chosen lobby and no session that is already active.
            bool enableJoin = SelectedMatch != null && NetworkManager.ActiveSession == null;
            JoinButton.isEnabled = enableJoin;
        }

        void DeleteCurrentList()
        {
            // Delete the previously listed matches
            for (int i = 0; i < _children.Count; ++i)
            {
                Destroy(_children[i]);
            }
            _children.Clear();
        }

        public void ShowMatches(List<Lobby> matches)
        {
            DeleteCurrentList();

            // Reorders the caller's list in place, not a copy.
            ResortFriendsToTop(matches);

            for (int i = 0; i < matches.Count; ++i)
            {
                var obj = NGUITools.AddChild(ListContentParent.gameObject, MatchRowPrefab);
                var entry = obj.GetComponent<GameListEntry>();
                // The friend flag comes from the parent's list of lobby ids that friends are in.
                entry.ConfigWithData(matches[i], Parent.FriendGames.Contains(matches[i].Id));
                entry.Parent = this;
                _children.Add(obj);
            }

            // Asks the grid to lay out the new rows.
            Grid.repositionNow = true;
        }

        void ResortFriendsToTop(List<Lobby> matches)
        {
            // Two lists, with friends one first followed by non-friends
            List<Lobby> friends = new List<Lobby>();
            List<Lobby> nonFriends = new List<Lobby>();

            foreach (Lobby lobby in matches)
            {
                if (Parent.FriendGames.Contains(lobby.Id))
                {
                    friends.Add(lobby);
                }
                else
                {
                    nonFriends.Add(lobby);
                }
            }

            // Pop the results into the matches list
            matches.Clear();
            // Each group keeps its original order. For example, [A, F1, B, F2], where F1 and F2
            // are friends' lobbies, becomes [F1, F2, A, B].
            matches.AddRange(friends);
            matches.AddRange(nonFriends);
        }

        // Find the lobby associated with the new info and send that along to the lobby entry
        public void UpdateMatch(Lobby newInfo)
        {
            GameListEntry toUpdate = FindItemForMatch(newInfo);
            if (toUpdate != null)
            {
                // A lobby with no row yet is ignored rather than added.
                toUpdate.ConfigWithData(newInfo, Parent.FriendGames.Contains(newInfo.Id));
            }
        }

        public void RemoveLobby(Lobby toRemove)
        {
            if (toRemove == null)
            {
                return;
            }

            for (int i = 0; i < _children.Count; ++i)
            {
                var obj = _children[i];
                var entry = obj.GetComponent<GameListEntry>();
                // Rows are matched by Id, so a fresh Lobby instance for the same game still
                // matches.
                if (entry.Lobby.Id == toRemove.Id)
                {
                    _children.RemoveAt(i);
                    Destroy(obj);
                }
            }
        }

        private GameListEntry FindItemForMatch(Lobby info)
        {
            if (info == null)
            {
                return null;
            }

            foreach (var obj in _children)
            {
                var entry = obj.GetComponent<GameListEntry>();
                if (entry.Lobby.Id == info.Id)
                {
                    return entry;
                }
            }

            return null;
        }

        private int FindIndexForMatch(Lobby info)
        {
            if (info == null)
            {
                return -1;
            }

            for (int i = 0; i < _children.Count; ++i)
            {
                var obj = _children[i];
                var entry = obj.GetComponent<GameListEntry>();
                if (entry.Lobby.Id == info.Id)
                {
                    return i;
                }
            }
            return -1;
        }

        // Sets the item as selected, so that it will display the highlight
        public void SetSelection(Lobby info)
        {
            // The old row is unhighlighted only if it is still listed.
            if (SelectedMatch != null)
            {
                var oldSel = FindItemForMatch(SelectedMatch);
                if (oldSel != null)
                {
                    oldSel.SetSelected(false);
                }
            }

            SelectedMatch = info;

            var selection = FindItemForMatch(info);
            // Scrolls the list so the newly selected row is centered.
            Center.CenterOn(selection.transform);
        }

        public override void HighlightNext()
        {
            int myIndex = FindIndexForMatch(SelectedMatch);
            // When nothing is selected (-1), or the last row is already selected, the selection is
            // left unchanged.
            if (myIndex == -1 || myIndex == _children.Count - 1)
            {
                return;
            }

            // The move goes through SelectAtIndex, which lets the row's OnSelection handle it
            // instead of setting SelectedMatch directly.
            SelectAtIndex(myIndex + 1);
        }

        public override void HighlightPrev()
        {
            int myIndex = FindIndexForMatch(SelectedMatch);
            if (myIndex == -1 || myIndex == 0)
            {
                return;
            }

            SelectAtIndex(myIndex - 1);
        }

        public override void ChooseCurrent()
        {
            // Doesn't apply
        }

        public override void SelectAtIndex(int idx)
        {
            if (idx < 0 || idx >= _children.Count)
            {
                return;
            }

            var child = _children[idx];
            var entry = child.GetComponent<GameListEntry>();
            // Out-of-range indices are ignored above. A valid index hands the selection to the row
            // itself.
            entry.OnSelection();
        }
    }
}
