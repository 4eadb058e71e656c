using UnityEngine;
using BetterTags;
using InControl;

namespace Alsatix.Monocles
{
	/// <summary>
	/// Shows a bubble over Watching while it is dead and a respawn is still possible. It is always
	/// hidden while the player is alive.
	/// </summary>
	public class TombstoneBubble : MonoBehaviour 
	{
		bool _visible;
	
		public SpriteAnimator Anim;
		public SpriteRenderer Renderer;
		
		public Player Watching;
		
		void Update()
		{
			if(Watching.IsDead)
			{
				bool livesAvailable = PersistentGameInfo.Instance.LivesAvailable();
				int numPlayers = PersistentGameInfo.Instance.NumPlayers;
				switch(PersistentGameInfo.Instance.GameType)
				{
					case GameType.LocalMP:
						// With one local player, or with lives left but no players remaining,
						// neither branch runs and the current state is kept.
						if(numPlayers > 1 && livesAvailable && !Watching.NoPlayersRemaining())
						{
							SetVisible(true);
						}
						// hide if game over
						else if(!livesAvailable)
						{
							SetVisible(false);
						}
						// if local and game not over, ignore since both players will die at the same time
						break;
					case GameType.NetworkMP:
						// if networked, always show
						if(!Watching.NoPlayersRemaining())
						{
							SetVisible(true);
						}
						// This runs after the show branch, so running out of lives wins in the
						// same frame.
						if(!livesAvailable)
						{
							SetVisible(false);
						}
						break;
					
				}
			}
			else
			{
				SetVisible(false);
			}
		}
		
		void SetVisible(bool val)
		{
			if(val == _visible)
				return;
			
			Renderer.enabled = val;
			if(val)
			{
				Anim.Play();
			}
			else
			{
				Anim.Stop();
			}
			_visible = val;
		}
	}
}
