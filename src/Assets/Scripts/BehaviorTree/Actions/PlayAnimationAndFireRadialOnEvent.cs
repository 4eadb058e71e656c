/*
 * Extends PlayAnimation so that, while running, each FireEvent spawns a ring of NumBullets evenly
 * spaced bullets from the parent, and FinishEvent ends the node with Success.
 */
using UnityEngine;

namespace Alsatix.Monocles
{
	public class PlayAnimationAndFireRadialOnEvent : PlayAnimation
	{
		public string BulletPrefab;
        public string FireEvent;
        public float FireOffsetX = 0f;
        public float FireOffsetY = 0f;
        public int NumBullets;

        public PlayAnimationAndFireRadialOnEvent() { }

        public override Powers.Node Clone()
        {
            return new PlayAnimationAndFireRadialOnEvent
            {
                ParentName = this.ParentName,
                AnimationName = this.AnimationName,
                FinishEvent = this.FinishEvent,
                WaitForCompletion = this.WaitForCompletion,
                FireEvent = this.FireEvent,
                FireOffsetX = this.FireOffsetX,
                FireOffsetY = this.FireOffsetY,
                NumBullets = this.NumBullets,
                BulletPrefab = this.BulletPrefab
            };
        }

        /// <summary>
        /// Handles both events itself without calling base.ProcessEvent; FinishEvent is compared
        /// first, so if the two names match the node finishes without firing.
        /// </summary>
        public override void ProcessEvent(string evt, Powers.Context ctx)
        {
            if (this._finished || this._currentState != Powers.ReturnState.Running) return;

            if (evt.Equals(FinishEvent)) this.SetFinalState(Powers.ReturnState.Success);
			else if(evt.Equals(FireEvent) )
			{
       			// Every FireEvent received while Running fires another full ring.
       			var parent = ctx.Get<BehaviorTreeEnemy>(ParentName);

				FireBullets(parent);
			}
        }

        /// <summary>
        /// Example: NumBullets 4 gives an increment of 90 and angles 0, 90, 180 and 270; with 0 the
        /// loop never runs and nothing is fired.
        /// </summary>
        protected void FireBullets(BehaviorTreeEnemy parent)
		{
			float angleIncrement = 360f / NumBullets;
			for( int i = 0; i < NumBullets; i++)
			{
				float angle = angleIncrement * i;
				parent.CallSpawnBullet(BulletPrefab, FireOffsetX, FireOffsetY, angle);
			}
		}
    }
}
