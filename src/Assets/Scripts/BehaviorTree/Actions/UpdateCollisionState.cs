/*
 * One-shot node that sets whether the enemy named by ParentName can be knocked back and whether
 * its collision is enabled, then succeeds on the first tick.
 */
using UnityEngine;

namespace Alsatix.Monocles
{
	public class UpdateCollisionState : Powers.Node
	{
		public string ParentName;
        /// <summary>
        /// Defaults to false, so a node that leaves it unset turns collision off.
        /// </summary>
        public bool CollisionEnabled = false;
        public bool KnockbackEnabled;
        public UpdateCollisionState() { }

        public override Powers.Node Clone()
        {
            return new UpdateCollisionState
            {
                ParentName = this.ParentName,
                KnockbackEnabled = this.KnockbackEnabled,
                CollisionEnabled = this.CollisionEnabled
            };
        }

        public override Powers.ReturnState Tick(Powers.Context c) 
        {
            if(this._finished) return this._finalState;

            var parent = c.Get<BehaviorTreeEnemy>(ParentName);
            // Both settings are applied on every run, so an unset KnockbackEnabled also turns
            // knockback off.
            parent.CanKnockback = KnockbackEnabled;
            parent.UpdateCollisionState(CollisionEnabled);
  
            return this.SetFinalState(Powers.ReturnState.Success);
        }
    }
}
