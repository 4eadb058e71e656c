using Powers;

namespace Alsatix.Monocles {
    /// <summary>
    /// <para>Serves as an "actually die" node. It kills the parent and then ends in
    /// success.</para>
    /// </summary>
    public class Die : Node {
        public string ParentName;

        public override Node Clone() {
            return new Die {ParentName = ParentName};
        }

        public override ReturnState Tick(Context c) {
            if (_finished) {
                return _finalState;
            }

            var parent = c.Get<BehaviorTreeEnemy>(ParentName);
            // The node succeeds right after this call. It never checks whether the parent was
            // already dead.
            parent.Die();

            return SetFinalState(ReturnState.Success);
        }
    }
}
