/*
 * Base for interactables: it toggles a prompt dialog and leaves device input handling to
 * subclasses.
 */
using UnityEngine;

namespace Alsatix.Monocles
{
	public abstract class InteractionTrigger : MonoBehaviour
	{
		public InteractionDialog Dialog;
		
		public virtual void SetPromptVisible( bool val )
		{
			Dialog.SetVisible(val);
		}
		
		public abstract void ProcessInput( InControl.InputDevice device );
	}
}
