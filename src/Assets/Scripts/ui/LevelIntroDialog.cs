/*
 * Shows an intro card once per floor with the level title, lives and objective. It slides its
 * clipped panel in along FadeRange, holds for ShowTime, then slides out, and Action1 dismisses it
 * early. ShownForFloor records which floors have shown the card and needs an entry for every level
 * index passed in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Alsatix.Monocles
{
	public class LevelIntroDialog : MonoBehaviour
	{
		public GameObject Root;
		public UILabel TitleLabel;
		public UILabel ObjectiveLabel;
		public UILabel LivesLabel;
		public UIPanel Panel;
		public Vector2 FadeRange;
		public float FadeTime;
		public float ShowTime;
		public AnimationCurve FadeCurve;
		public List<bool> ShownForFloor;
		
		private bool _visible;
		private Coroutine _coroutine;
		private Objective _objective;
		
		public void SetVisible( bool val, int level )
		{
			// Callers that hide the card pass level -1; because !val is checked first,
			// ShownForFloor is not indexed in that case.
			if( !val || ShownForFloor[level] )
			{
				_visible = false;
				Root.SetActive(false);
			}
			else
			{
				// The floor is marked as shown before the zone's ShowIntro check, so a zone
				// without an intro still uses up that floor's card.
				ShownForFloor[level] = true;
				
				var zoneObj = BetterTags.TagSystem.GameObjectForTag("zone");
				var zone = zoneObj.GetComponent<ZoneObject>().Zone;
				if (!zone.ShowIntro) return;
				
				PopulateData(level, zone);
				
				Panel.clipOffset = new Vector2(FadeRange.x, 0);
				
				Root.SetActive(true);
				_visible = true;
				
				if( _coroutine != null ) StopCoroutine( _coroutine );
				_coroutine = StartCoroutine( ShowDialog(ShowTime) );
			}
		}
		
		private void PopulateData( int level, Zone zone )
		{
			// Levels 1 and 3 get fixed titles; other levels show the zone prefix followed by the
			// one-based level number, so level 2 shows the prefix and then "3".
			if (level == 1)
				TitleLabel.text = "Ye Olde Shoppe";
			else if (level == 3)
				TitleLabel.text = "- Boss -";
			else
			{
				// infer from level
				string label = string.Format("{0}{1}",zone.LevelPrefix,(level+1));
				TitleLabel.text = label;
			}
			
			var gameInfo = PersistentGameInfo.Instance;
			LivesLabel.text = gameInfo.LivesRemaining.ToString();
			
			// Looks for an objective tagged with the zero-based level index; without one, the
			// objective line is blank.
			var objtag = string.Format("objective_level_{0}", level);
			var objObj = BetterTags.TagSystem.GameObjectForTag(objtag);
			if( objObj != null ) {
				_objective = objObj.GetComponent<Objective>();
				string text = _objective.GetObjectiveText();
				ObjectiveLabel.text = string.Format("OBJECTIVE:\n{0}", text);
			}
			else
				ObjectiveLabel.text = string.Empty;
		}
		
		/// <summary>
		/// The clip offset moves from FadeRange.x to FadeRange.y as FadeCurve rises from 0 to 1,
		/// and the curve runs backwards to slide the card out.
		/// </summary>
		IEnumerator ShowDialog( float delay )
		{
			float time = 0;
			while( time < FadeTime )
			{
				time = Mathf.Clamp( time + Time.deltaTime, 0, FadeTime );
				
				float perc = time / FadeTime;
				float val = FadeCurve.Evaluate(perc);
				Panel.clipOffset = new Vector2(FadeRange.x + val*(FadeRange.y - FadeRange.x), 0);
				yield return 0;
			}
			Panel.clipOffset = new Vector2(FadeRange.y, 0);
			
			yield return new WaitForSeconds(delay);
			
			time = 0;
			while( time < FadeTime )
			{
				float perc = time / FadeTime;
				float val = FadeCurve.Evaluate(1f-perc);
				Panel.clipOffset = new Vector2(FadeRange.x + val*(FadeRange.y - FadeRange.x), 0);
				
				time = Mathf.Clamp( time + Time.deltaTime, 0, FadeTime );
				yield return 0;
			}
			
			SetVisible(false, -1);
			_objective = null;
			_coroutine = null;
		}
		
		void Update()
		{
			// The objective text is rewritten every frame so the progress it shows stays current.
			if( _visible && _objective != null )
			{
				var text = _objective.GetObjectiveText();
				ObjectiveLabel.text = string.Format("OBJECTIVE:\n{0}", text);
			}
			
			if( _visible )
			{
				var dev = InControl.InputManager.ActiveDevice;
				
				if( dev.Action1.WasPressed && _coroutine != null )
				{
					StopCoroutine( _coroutine );
					_coroutine = null;
					
					SetVisible(false, -1);
					_objective = null;
				}
			}
		}
	}
}
