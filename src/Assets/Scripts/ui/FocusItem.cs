/*
 * Drives menu focus from a controller: FocusItem components form a graph through their
 * Up/Down/Left/Right neighbours, FocusList holds the ordered items and the current index, and
 * FocusManager polls the active InControl device each frame and passes that input to the list.
 * Highlight, unhighlight and select reach each item's Target through SendMessage, so any script on
 * that object can react. An item whose IsLocked returns true takes over input: the manager then
 * only calls its ProcessInput and skips navigation, confirm and cancel. FocusManager.Start calls
 * FocusList.ResetState so the current index matches the highlighted item.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Auditory;

namespace Alsatix.Monocles
{
	public class FocusItem : MonoBehaviour
	{
		public GameObject Target;
		public FocusItem UpItem;
		public FocusItem DownItem;
		public FocusItem LeftItem;
		public FocusItem RightItem;
		public string ConfirmSFX = "base-ui-select";
		
		/// <summary>
		/// Tests the mask in Up, Down, Left, Right order, and later matches overwrite earlier ones,
		/// so for Up|Right with both neighbours set, Right wins. A disabled result is not returned;
		/// the search continues from that item with the same mask, so focus jumps over it to its
		/// own neighbour.
		/// </summary>
		public FocusItem GetItemForInput( FocusDirection mask )
		{
			FocusItem item = null;
			if( (mask & FocusDirection.Up) != 0 && ItemForDirection(FocusDirection.Up) != null )
				item = ItemForDirection(FocusDirection.Up);
			if( (mask & FocusDirection.Down) != 0 && ItemForDirection(FocusDirection.Down) != null )
				item = ItemForDirection(FocusDirection.Down);
			if( (mask & FocusDirection.Left) != 0 && ItemForDirection(FocusDirection.Left) != null )
				item = ItemForDirection(FocusDirection.Left);
			if( (mask & FocusDirection.Right) != 0 && ItemForDirection(FocusDirection.Right) != null )
				item = ItemForDirection(FocusDirection.Right);
			
			if( item != null && !item.IsEnabled() )
				item = item.GetItemForInput(mask);
			
			return item;
		}
		
		/// <summary>
		/// Only single-direction values map to a neighbour; None or a combined mask returns null.
		/// </summary>
		public FocusItem ItemForDirection( FocusDirection dir )
		{
			switch(dir)
			{
				case FocusDirection.Down: return DownItem;
				case FocusDirection.Up: return UpItem;
				case FocusDirection.Left: return LeftItem;
				case FocusDirection.Right: return RightItem;
				default: return null;
			}
		}
		
		public virtual bool IsEnabled()
		{
			return true;
		}
		
		public virtual bool CanLockInput()
		{
			return false;
		}
		
		public virtual bool IsLocked()
		{
			return false;
		}
		
		public virtual bool NeedsRawInput()
		{
			return false;
		}
		
		public virtual void ProcessInput()
		{
		}
		
		public virtual void CallOnHighlight()
		{
			// Highlighting plays the confirm sound too, so ResetState and every navigation step
			// are audible.
			this.PlaySFX(ConfirmSFX);
			MakeCall(Target, "OnHighlight");
		}
		
		public virtual void CallOnUnhighlight()
		{
			MakeCall(Target, "OnUnhighlight");
		}
		
		public virtual void CallOnItemSelect()
		{
			this.PlaySFX(ConfirmSFX);
			MakeCall(Target, "OnItemSelect");
		}
		
		/// <summary>
		/// DontRequireReceiver means a Target without a matching method is ignored silently; only a
		/// missing Target is reported.
		/// </summary>
		private void MakeCall( GameObject target, string method )
		{
			if( target != null )
				target.SendMessage(method, SendMessageOptions.DontRequireReceiver);
			else
				Debug.LogWarning("Focus item " + name + " has invalid information for " + method);
		}
		
		protected void PlaySFX( string toPlay )
		{
			// An unknown sound name is skipped, so a misspelled ConfirmSFX silences the item
			// without an error.
			var sfx = Catalog<Auditory.SoundEffect>.GetEntryByName(toPlay);
			if( sfx == null ) return;
			sfx.PlayAtPosition(Vector3.zero, 1f);
		}
	}
	
	[Serializable]
	public class FocusList
	{
		public int DefaultSelection;
		/// <summary>
		/// -1 means there is no cancel item; otherwise it is an index into Items.
		/// </summary>
		public int CancelSelection = -1;
		public List<FocusItem> Items;
		
		private int _current;
		
		/// <summary>
		/// Highlights only the default item and unhighlights the rest, so each item's visual state
		/// agrees with _current.
		/// </summary>
		public void ResetState()
		{
			_current = DefaultSelection;
			for(int i = 0; i < Items.Count; i++)
			{
				if (i == DefaultSelection) Items[i].CallOnHighlight();
				else Items[i].CallOnUnhighlight();
			}
		}
		
		/// <summary>
		/// Wraps an index into 0..len-1, also for negatives: Repeat(-1, 4) adds 4 to get 3, and 3 %
		/// 4 is 3.
		/// </summary>
		public int Repeat(int val, int len)
		{
			while( val < 0 ) val += len;
			return val % len;
		}
		
		/// <summary>
		/// Walks forward, wrapping, to the first enabled item. If every other item is disabled, the
		/// walk ends back at the start and that item is highlighted again. With 3 items, current 2
		/// and item 0 disabled, item 0 is skipped and item 1 becomes current. Prev walks the same
		/// way backwards.
		/// </summary>
		public void Next()
		{
			Items[_current].CallOnUnhighlight();
			var index = _current;
			_current = Repeat(_current + 1, Items.Count);
			while( _current != index )
			{
				if( Items[_current].IsEnabled() ) break;
				_current = Repeat(_current + 1, Items.Count);
			}
			Items[_current].CallOnHighlight();
		}
		
		public void Prev()
		{
			Items[_current].CallOnUnhighlight();
			var index = _current;
			_current = Repeat(_current - 1, Items.Count);
			while( _current != index )
			{
				if( Items[_current].IsEnabled() ) break;
				_current = Repeat(_current - 1, Items.Count);
			}
			Items[_current].CallOnHighlight();
		}
		
		/// <summary>
		/// Moves along the neighbour graph, not list order. The found item must be in Items,
		/// because its list index becomes the new current index. Returns true only when focus
		/// moved, which restarts the manager's repeat delay.
		/// </summary>
		public bool HandleDirectionalInput( FocusDirection dirmask )
		{
			bool retval = false;
			var current = GetCurrentSelection();
			var newitem = current.GetItemForInput(dirmask);
			if( newitem != null )
			{
				Items[_current].CallOnUnhighlight();
				_current = Items.IndexOf(newitem);
				newitem.CallOnHighlight();
				retval = true;
			}
			
			return retval;
		}
		
		public void ActivateSelection()
		{
			var curItem = Items[_current];
			curItem.CallOnItemSelect();
		}
		
		/// <summary>
		/// Selects the cancel item no matter which item is highlighted, and leaves the current
		/// index unchanged.
		/// </summary>
		public void ActivateCancelItem()
		{
			if( CancelSelection == -1 ) return;
			var curItem = Items[CancelSelection];
			curItem.CallOnItemSelect();
		}
		
		/// <summary>
		/// Only items that ask for raw input get per-frame ProcessInput calls.
		/// </summary>
		public void UpdateSelected()
		{
			var curItem = Items[_current];
			if( curItem.NeedsRawInput() )
				curItem.ProcessInput();
		}
		
		public FocusItem GetCurrentSelection()
		{
			return Items[_current];
		}
	}
	
	public class FocusManager : MonoBehaviour
	{
		private bool _suspended;
		private float _lastTime;
		private float _sinceLastSwitch;
		
		public FocusList FocusList;
		
		public bool IgnoreTimeScale;
		public float SwitchDelay;
		public bool CancelOnStart;
		
		public void ResetState()
		{
			FocusList.ResetState();
		}
		
		void Start()
		{
			FocusList.ResetState();
		}
		
		public void Suspend()
		{
			_suspended = true;
		}
		
		public void Resume()
		{
			_suspended = false;
		}
		
		/// <summary>
		/// Order per frame: a locked item gets only its own processing; otherwise the current item
		/// processes input, navigation runs, then Action1 confirms, or failing that a cancel press
		/// activates the cancel item.
		/// </summary>
		void Update()
		{
			if( _suspended ) return;
			
			var cur = GetCurrent();
			if( cur.IsLocked() )
			{
				FocusList.UpdateSelected();
				return;
			}
			
			var dev = InControl.InputManager.ActiveDevice;
			if( dev == null ) return;
			
			FocusList.UpdateSelected();
			UpdateSelection(dev);
			if( dev.Action1.WasPressed )
			{
				FocusList.ActivateSelection();
			}
			else if( ShouldCancel(dev) )
			{
				FocusList.ActivateCancelItem();
			}
		}
		
		/// <summary>
		/// Action2 always cancels; Start or Options cancel only when CancelOnStart is set.
		/// </summary>
		private bool ShouldCancel(InControl.InputDevice device)
		{
			if( device.Action2.WasPressed ) return true;
			bool retval = CancelOnStart;
			retval = retval && ( device.GetControl(InControl.InputControlType.Start).WasPressed || device.GetControl(InControl.InputControlType.Options).WasPressed );
			return retval;
		}
		
		public FocusItem GetCurrent()
		{
			return FocusList.GetCurrentSelection();
		}
		
		/// <summary>
		/// A direction is on when its D-pad button is held or the left stick is past 0.9 on that
		/// axis, so a diagonal can set two bits.
		/// </summary>
		private FocusDirection GetDirMask(InControl.InputDevice device)
		{
			FocusDirection mask = FocusDirection.None;
			mask |= (device.DPadUp.IsPressed || device.LeftStick.Value.y > 0.9f) ? FocusDirection.Up : FocusDirection.None;
			mask |= (device.DPadDown.IsPressed || device.LeftStick.Value.y < -0.9f) ? FocusDirection.Down : FocusDirection.None;
			mask |= (device.DPadLeft.IsPressed || device.LeftStick.Value.x < -0.9f) ? FocusDirection.Left : FocusDirection.None;
			mask |= (device.DPadRight.IsPressed || device.LeftStick.Value.x > 0.9f) ? FocusDirection.Right : FocusDirection.None;
			return mask;
		}
		
		/// <summary>
		/// _sinceLastSwitch keeps growing while no direction is held, so the first press moves at
		/// once; holding then repeats every SwitchDelay, because only a successful move resets the
		/// timer. With IgnoreTimeScale the delay runs on real time, so menus still move when the
		/// time scale is zero. Because _lastTime starts at 0, the first delta is the whole time
		/// since startup.
		/// </summary>
		private void UpdateSelection(InControl.InputDevice device)
		{
			FocusDirection dirmask = GetDirMask(device);

			if (IgnoreTimeScale)
			{
				var rt = Time.realtimeSinceStartup;
				var delta = rt - _lastTime;
				_lastTime = rt;
				_sinceLastSwitch += delta;
			}
			else
			{
				_sinceLastSwitch += Time.deltaTime;
			}

			if( _sinceLastSwitch < SwitchDelay ) return;
			
			if( dirmask != FocusDirection.None )
			{
				var hsuccess = FocusList.HandleDirectionalInput(dirmask);
				if( hsuccess ) _sinceLastSwitch = 0;
			}
		}
	}
}
