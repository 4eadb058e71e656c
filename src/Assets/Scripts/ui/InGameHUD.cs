/*
 * Drives the in-game overlay: per-player HUD slots that are assigned, hidden or switched to a
 * press-start prompt by index, a lives counter, and an objective label for the zone in
 * ActiveLayer. Each frame the objective text is rebuilt from the tagged Objective object. A second
 * copy of the label is animated over it as a flash whenever the text changes or a periodic timer
 * runs out. An ActiveLayer of -1 stops all per-frame updates.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using BetterTags;

namespace Alsatix.Monocles
{
	public class InGameHUD : MonoBehaviour
	{	
		private float _periodicFlashTime;
		private Coroutine _flashing;
		
		public int ActiveLayer;
		
		public List<PlayerHUD> PlayerHUDs;
		public UILabel LivesRemainingLabel;
		public UILabel ObjectiveLabel;
		public UILabel ObjectiveLabelScale;
		public SinglePlayerDeathDialog SPDeathDialog;
		public Camera UICamera;
		
		public float ObjectiveFlashTime;
		public float PeriodicObjectiveFlashTime;
		public AnimationCurve ObjectiveFlashAlpha;
		public AnimationCurve ObjectiveFlashScale;
		
		public void ToggleVisibility()
		{
			UICamera.enabled = !UICamera.enabled;
		}
		
		public void ShowSinglePlayerDeathDialog()
		{
			SPDeathDialog.SetVisible(true);
		}
		
		public void ShowNothingAtIndex( int idx )
		{
			PlayerHUDs[idx].SetVisible(false);
		}
		
		public void ShowPressStartAtIndex( int idx )
		{
			PlayerHUDs[idx].ShowPressStart();
		}
	
		public void RegisterPlayer( int idx, Player p )
		{
			PlayerHUDs[idx].SetPlayer(p);
			
			// Network games look the player up by the owner of its networked object, and local
			// games by slot index; the lines after need one of these to find the player's info.
			PlayerInfo pinfo = null;
			switch(PersistentGameInfo.Instance.GameType)
			{
				case GameType.NetworkMP:
					pinfo = PersistentGameInfo.Instance.FindPlayerInfo(p.GetNetworkedObject().OwnerId);
					break;
				case GameType.LocalMP:
					pinfo = PersistentGameInfo.Instance.Players[idx];
					break;
			}
			
			PlayerHUDs[idx].SetVisible(true);
			PlayerHUDs[idx].SetCharacter(pinfo.PrefabToUse, pinfo.ColorsToUse);
			PlayerHUDs[idx].SetName(pinfo.Name);
			
			PlayerHUDs[idx].HidePressStart();
		}
		
		public void RemovePlayerAtIndex( int idx )
		{
			PlayerHUDs[idx].SetPlayer(null);
			PlayerHUDs[idx].SetVisible(false);
			PlayerHUDs[idx].ShowPressStart();
		}
		
		void Start()
		{
			foreach( var hud in PlayerHUDs )
				hud.SetVisible(false);
		}
		
		void Update()
		{
			if( ActiveLayer == -1 ) return;
			
			UpdateObjective();
			UpdateLivesRemaining();
		}
		
		private void UpdateObjective()
		{
			var prevObjectiveLabelText = ObjectiveLabel.text;
			
			// The objective is found through a tag built from the active layer, so each zone's
			// objective object must carry that tag.
			var tag = "objective_" + Zone.ToTag(ActiveLayer);
			var objectiveObj = TagSystem.GameObjectForTag(tag);
			if( objectiveObj != null ) {
				var objective = objectiveObj.GetComponent<Objective>();
				if( objective.IsObjectiveCompleted() )
				{
					// The bracketed hex codes are NGUI colour markup, and [-] ends the colour.
					ObjectiveLabel.text = string.Format("[0bc97f]OBJECTIVE COMPLETE:[-]\n{0}", objective.GetObjectiveText());
				}
				else
				{
					ObjectiveLabel.text = string.Format("[ffb71c]OBJECTIVE:[-]\n{0}", objective.GetObjectiveText());
				}
			} else
				ObjectiveLabel.text = string.Empty;
			
			_periodicFlashTime += Time.deltaTime;
			// A flash restarts on any text change or when the periodic timer reaches
			// PeriodicObjectiveFlashTime; a running flash is stopped first so only one animates at
			// a time.
			if( prevObjectiveLabelText != ObjectiveLabel.text || _periodicFlashTime >= PeriodicObjectiveFlashTime )
			{
				if( _flashing != null ) {
					StopCoroutine(_flashing);
					_flashing = null;
				}
				
				_periodicFlashTime = 0;
				_flashing = StartCoroutine( FlashObjectiveText() );
			}
		}
		
		private void UpdateLivesRemaining()
		{
			var gameInfo = PersistentGameInfo.Instance;
			LivesRemainingLabel.text = gameInfo.LivesRemaining.ToString();
		}
		
		/// <summary>
		/// Animates the overlay label over ObjectiveFlashTime seconds: elapsed time is normalised
		/// to 0..1 and fed to the alpha and scale curves, and the scale multiplies the main label's
		/// own scale. Resetting _periodicFlashTime at the end makes the next periodic flash count
		/// from the moment this one finished.
		/// </summary>
		private IEnumerator FlashObjectiveText()
		{
			ObjectiveLabelScale.text = ObjectiveLabel.text;
			
			var color = ObjectiveLabel.color;
			var labelTransform = ObjectiveLabelScale.transform;
			var baseScale = ObjectiveLabel.transform.localScale;
			labelTransform.localScale = baseScale;
			ObjectiveLabelScale.enabled = true;
			
			float time = 0;
			while( time < ObjectiveFlashTime )
			{
				float perc = Mathf.Clamp01(time / ObjectiveFlashTime);
				float alpha = ObjectiveFlashAlpha.Evaluate(perc);
				float scale = ObjectiveFlashScale.Evaluate(perc);
				
				color.a = alpha;
				ObjectiveLabelScale.color = color;
				ObjectiveLabelScale.transform.localScale = baseScale * scale;
				
				time += Time.deltaTime;
				yield return 0;
			}
			
			ObjectiveLabelScale.enabled = false;
			_flashing = null;
			_periodicFlashTime = 0;
		}
	}
}
