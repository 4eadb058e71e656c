using Mapgen.Common;
using Node = Powers.Node;
using Powers;
using System;
using System.Collections.Generic;
using TinyJSON;
using UnityEngine;
using Alsatix.Networking;

using Object = UnityEngine.Object;

namespace Alsatix.Monocles {
    using static Mapgen.ListExtensions;

    /// <summary>
    /// This node allows a creature (the parent actor) to spawn multiple clones. These clones will
    /// initially be positioned around it in a circle. A single random player is chosen to "see" each
    /// clone, allowing it to ignore the others.
    /// </summary>
    public class ChimneySweepSpawnClones : Node {
        /// <summary>
        /// Holds the parent plus its clones. The parent is also kept in _main so it can be told
        /// apart.
        /// </summary>
        [Exclude] private readonly List<BehaviorTreeEnemy> _enemies = new List<BehaviorTreeEnemy>(10);
        [Exclude] private bool _fadingIn;

        [Exclude] private BehaviorTreeEnemy _main;

        [Exclude] private float _sinceStart;

        /// <summary>
        /// The radius of the circle of clones.
        /// </summary>
        public float CircleRadius;

        /// <summary>
        /// How many clones should be spawned?
        /// </summary>
        public int CloneCount;

        /// <summary>
        /// The prefab that should be used for the clones. This should most likely be our own
        /// agent type!
        /// </summary>
        public string ClonePrefab;

        /// <summary>
        /// The name of the actor that this node is placed near/below/next to in the tree. The
        /// clones will be anchored here.
        /// </summary>
        public string ParentName;

        /// <summary>
        /// The amount of time that the node will wait after finishing the deleport animation
        /// before revealing/initiating its animation.
        /// </summary>
        public float PostDeleportDelay;

        /// <summary>
        /// Shared by all instances, and used only to shuffle the circle order.
        /// </summary>
        [Exclude]
        private static readonly System.Random _rand = new System.Random();

        public override Node Clone() {
            return new ChimneySweepSpawnClones {
                ParentName = ParentName,
                ClonePrefab = ClonePrefab,
                CloneCount = CloneCount,
                CircleRadius = CircleRadius,
                PostDeleportDelay = PostDeleportDelay
            };
        }

        /// <summary>
        /// Any OnAnimationComplete while running ends the node. Everyone goes idle, and the clones
        /// regain collision and knockback, but the parent does not.
        /// </summary>
        public override void ProcessEvent(string evt, Context ctx) {
            if (_finished || _currentState != ReturnState.Running) return;

            if (evt.Equals("OnAnimationComplete")) {
                for (var i = 0; i < _enemies.Count; i++) {
                    _enemies[i].CallSetState(ActorState.Idle);
                    _enemies[i].CallChangeAnimation("idle", false);

                    if (_enemies[i] != _main) {
                        _enemies[i].UpdateCollisionState(true);
                        _enemies[i].CanKnockback = true;
                    }
                }

                SetFinalState(ReturnState.Success); // we did it. :D
            }
        }

        public override void Reset() {
            base.Reset();
            _sinceStart = 0f;
            _fadingIn = false;
        }

        /// <summary>
        /// Destroys the clones from the last run. The parent is removed from the list first so it
        /// is never destroyed. Entries already destroyed compare equal to null under Unity's object
        /// equality and are skipped.
        /// </summary>
        private void ClearPreviousEnemies() {
            _enemies.Remove(_main);

            for (var i = 0; i < _enemies.Count; i++) {
                if (_enemies[i] != null) {
                    if (NetworkManager.IsNetworkedGame) {
                        NetworkManager.Destroy(_enemies[i].gameObject);
                    } else {
                        Object.Destroy(_enemies[i].gameObject);
                    }
                }
            }
            _enemies.Clear();
            _main = null;
        }

        public override ReturnState Tick(Context c) {
            if (_finished) return _finalState;

            // Old clones are cleared before new ones spawn, so running the node again does not
            // pile up clones.
            if (_currentState == ReturnState.Unvisited) {
                ClearPreviousEnemies();
                CreateAndPosition(c);

                return SetCurrentState(ReturnState.Running);
            }

            // Fade-in starts once, on the first tick at or after PostDeleportDelay. No timer ends
            // the node; only the animation event does.
            if (_sinceStart >= PostDeleportDelay && _fadingIn == false) {
                StartFadeIn();
            }

            // The timer starts counting on the second tick, because the first tick returns right
            // after spawning.
            _sinceStart += c.GetFloat("delta_time");
            // The parent is held in place on every tick until the node ends.
            _main.FreezeMovement();

            return SetCurrentState(ReturnState.Running);
        }

        private void StartFadeIn() {
            _fadingIn = true;
            for (var i = 0; i < _enemies.Count; i++) {
                _enemies[i].CallChangeAnimation("fade_in", false);
            }
        }

        /// <summary>
        /// Parent and clones share one shuffled list, so the parent lands at a random slot in the
        /// circle. The circle is centered on the middle of the current map, not on the parent.
        /// </summary>
        private void CreateAndPosition(Context c) {
            var parent = c.Get<BehaviorTreeEnemy>(ParentName);
            _main = parent;
            _enemies.Add(parent);
            for (var i = 0; i < CloneCount; i++) {
                _enemies.Add(SpawnClone(parent));
            }

            _enemies.Shuffle(_rand);
            PositionAroundCenter(_enemies, new Vector2(parent.GetCurrentMap().Width / 2f, parent.GetCurrentMap().Height / 2f));
        }

        /// <summary>
        /// Clones start invisible, frozen, without collision and without knockback. ProcessEvent
        /// restores collision and knockback later.
        /// </summary>
        private BehaviorTreeEnemy SpawnClone(BehaviorTreeEnemy parent) {
            var activePlayers = GetActivePlayers();

            var clone = parent.SpawnEnemy(ClonePrefab, Vector2.zero);
            var cloneBTE = clone.GetComponent<BehaviorTreeEnemy>();
            cloneBTE.CallChangeAnimation("invisible", false);
            cloneBTE.CallSetState(ActorState.Frozen);
            cloneBTE.UpdateCollisionState(false);
            cloneBTE.CanKnockback = false;
            cloneBTE.FreezeMovement();

            // With no living players, the clone gets no forced aggro target.
            if (activePlayers.Count > 0) {
                // Each clone draws its own random living player, so several clones can share a
                // target.
                var targeted = activePlayers[UnityEngine.Random.Range(0, activePlayers.Count)];
                cloneBTE.AddToAggro(targeted, 100, true);
            }

            return cloneBTE;
        }

        private List<Player> GetActivePlayers() {
            var results = new List<Player>();
            var players = BetterTags.TagSystem.AllGameObjectsForTag("player");
            foreach (var p in players) {
                var pComponent = p.GetComponent<Player>();
                if (pComponent.IsDead == false) {
                    results.Add(pComponent);
                }
            }
            return results;
        }

        private void PositionAroundCenter(List<BehaviorTreeEnemy> toPosition, Vector2 center) {
            // Spaces everyone evenly. The parent plus 3 clones gives a step of 2π / 4, which is 90
            // degrees. The list always holds the parent, so the count is never zero.
            var stepSize = 2 * Mathf.PI / toPosition.Count;

            for (var i = 0; i < toPosition.Count; i++) {
                var x = center.x + CircleRadius * Mathf.Cos(i * stepSize);
                var y = center.y + CircleRadius * Mathf.Sin(i * stepSize);

                toPosition[i].CallJumpToPosition(new Vector3(x, y, 0));
            }
        }
    }
}
