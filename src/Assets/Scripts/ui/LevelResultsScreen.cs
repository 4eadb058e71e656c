/*
 * Shows per-player results after a level. Once ContinueDelay has passed, any button press sends
 * everyone back to the airship zone: directly in local multiplayer, or through a server RPC in
 * network play.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Alsatix.Networking;

namespace Alsatix.Monocles
{
	public class LevelResultsScreen : NetworkedComponent
	{
		private float _sinceStart;
		private bool _transitioning;
		
		public List<PlayerResultsSection> PlayerInfo;
		public GameObject ContinueNotifier;
		
		public float ContinueDelay;
		
		void Start()
		{
			_transitioning = false;
			var pgi = PersistentGameInfo.Instance;
			for( int i = 0; i < PlayerInfo.Count; i++ )
			{
				PlayerInfo pinfo = i < pgi.Players.Count ? pgi.Players[i] : null;
				// Sections past the joined players get null, and each section's start is staggered
				// by 0.33 s, so slot 2 starts at 0.66 s.
				PlayerInfo[i].SetPlayerInfo(pinfo, 0.33f*i);
			}
			
			_sinceStart = 0;
			StartCoroutine(ShowContinueAfterDelay(2));
		}
		
		private IEnumerator ShowContinueAfterDelay( float delay )
		{
			yield return new WaitForSeconds(delay);
			
			GoTweenConfig config = new GoTweenConfig();
			// After 2 s, the continue notifier tweens to local y -38 over 0.33 s with cubic
			// ease-out.
			config.localPosition(new Vector3(0,-38f,0), false).setEaseType(GoEaseType.CubicOut);
			
			GoTween tween = Go.to(ContinueNotifier.transform, 0.33f, config);
			yield return StartCoroutine(tween.waitForCompletion());
		}
		
		void Update()
		{
			if( _transitioning ) return;
			
			_sinceStart += Time.deltaTime;
			// Clamping stops the timer from growing once the delay is reached.
			_sinceStart = Mathf.Clamp(_sinceStart, 0, ContinueDelay);
			if( _sinceStart < ContinueDelay ) return;
			
			var device = InControl.InputManager.ActiveDevice;
			if(device.AnyButton)
			{
				_transitioning = true;
				// _transitioning is set first so further presses are ignored; in network play the
				// transition is sent only to the server.
				switch (PersistentGameInfo.Instance.GameType)
				{
					case GameType.LocalMP:
						TransitionToZone();
						break;
					case GameType.NetworkMP:
						Rpc("TransitionToZone", SendOptions.Server);
						break;
				}
			}
		}
		
		[UncheckedRpc]
		private void TransitionToZone()
		{
			_transitioning = true;
			var gameInfo = PersistentGameInfo.Instance;
			gameInfo.CallSetCurrentZone("airship");
			
			switch(gameInfo.GameType)
			{
				case GameType.LocalMP:
					NetworkManager.LoadLevel("local_multiplayer");
					break;
				case GameType.NetworkMP:
					NetworkManager.LoadLevel("multiplayer_game");
					break;
			}
		}
	}
}
