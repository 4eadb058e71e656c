/*
 * A focus item that, when selected, locks input onto an embedded list. While it is locked,
 * FocusManager only calls ProcessInput, which scrolls with the left stick, chooses an entry on
 * Action1 and moves focus on, or unlocks on Action2.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Alsatix.Monocles
{
	public class ListFocusItem : SelectableFocusItem
	{
		private float _sinceLastScroll;
		
		public bool Locked;
		public float ScrollTime;
		public UIList List;
		
		public override bool CanLockInput()
		{
			return true;
		}
		
		public override bool IsLocked()
		{
			return Locked;
		}
		
		public override bool NeedsRawInput()
		{
			return true;
		}
		
		public override void ProcessInput()
		{
			if( !Locked ) return;
			
			var device = InControl.InputManager.ActiveDevice;
			float motion = device.LeftStickY.Value;
			
			_sinceLastScroll += GetDelta();
			// Stick down moves to the next entry and stick up to the previous one, at most once
			// per ScrollTime.
			if( _sinceLastScroll >= ScrollTime && Mathf.Abs(motion) > 0.9f )
			{
				if( motion < 0 ) { this.PlaySFX(ConfirmSFX); List.HighlightNext(); }
				else { this.PlaySFX(ConfirmSFX); List.HighlightPrev(); }
				_sinceLastScroll = 0;
			}
			
			if( device.Action1.WasPressed )
			{
				this.PlaySFX(ConfirmSFX);
				List.ChooseCurrent();
				Locked = false;
				Parent.FocusList.Next();
			}
			else if( device.Action2.WasPressed )
			{
				this.PlaySFX(ConfirmSFX);
				Locked = false;
			}
		}
		
		/// <summary>
		/// Replaces the base select and does not send OnItemSelect to Target: it starts the list at
		/// entry 0 and locks input.
		/// </summary>
		public override void CallOnItemSelect()
		{
			this.PlaySFX(ConfirmSFX);
			List.SelectAtIndex(0);
			Locked = true;
		}
	}
}
