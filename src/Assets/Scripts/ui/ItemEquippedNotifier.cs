/*
 * Announces a found item by sliding a clipped panel with the item's name and description into
 * view, holding it, then sliding it out, while keeping the notifier facing the same way as its
 * player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Alsatix.Monocles
{
	public class ItemEquippedNotifier : MonoBehaviour
	{
		private Coroutine _currentCoroutine;
		private bool _visible;
		
		public string TitleFormat = "Found: {0}!";
		
		public Player Player;
		public UILabel TitleLabel;
		public UILabel BodyLabel;
		public UIPanel Panel;
		public float StartX = -130f;
		public float EndX = 130f;
		public float PauseX;
		
		public void ShowForItem(string item)
		{
			var entry = Catalog<Item>.GetEntryByName(item);
			TitleLabel.text = string.Format(TitleFormat, entry.VisibleName);
			BodyLabel.text = entry.Description;
			
			// A new item restarts the slide from the beginning instead of queueing.
			if( _currentCoroutine != null ) StopCoroutine(_currentCoroutine);
			_currentCoroutine = StartCoroutine(ShowPanel());
		}
		
		/// <summary>
		/// Each slide moves the x of the panel's clip offset over 0.33 s with SmoothStep easing:
		/// StartX to PauseX going in, PauseX to EndX going out, with a 3 s hold between.
		/// </summary>
		IEnumerator ShowPanel()
		{
			_visible = true;
			
			Vector2 center = Panel.clipOffset;
			center.x = StartX;
			float duration = 0.33f;
			float time = 0;
			while( time <= duration )
			{
				float perc = Mathf.Clamp01(time / duration);
				float pos = Mathf.SmoothStep(StartX, PauseX, perc);
				center.x = pos;
				Panel.clipOffset = center;
				
				time += Time.deltaTime;
				yield return null;
			}
			
			yield return new WaitForSeconds(3);
			
			time = 0;
			while( time <= duration )
			{
				float perc = Mathf.Clamp01(time / duration);
				float pos = Mathf.SmoothStep(PauseX, EndX, perc);
				center.x = pos;
				Panel.clipOffset = center;
				
				time += Time.deltaTime;
				yield return null;
			}
			
			_currentCoroutine = null;
			_visible = false;
		}
		
		void Update()
		{
			if( _visible )
			{
				var playerScale = Player.transform.localScale;
				var selfScale = transform.localScale;
				selfScale.x = playerScale.x;
				transform.localScale = selfScale;
				
				var pos = transform.localPosition;
				// Keeps the notifier on the player's facing side: with pos.x of -20 and a player x
				// scale of -1, pos.x becomes 20 * -1 = -20, and with a scale of 1 it becomes 20.
				pos.x = Mathf.Abs(pos.x) * Mathf.Sign(selfScale.x);
				transform.localPosition = pos;
			}
		}
	}
}
