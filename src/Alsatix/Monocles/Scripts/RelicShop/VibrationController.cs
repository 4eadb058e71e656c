/*
 * Drives controller rumble for one player. Vibrate starts a timed rumble on the player's device,
 * and Update adds up elapsed time and sets the device back to zero once the duration passes.
 */
using UnityEngine;
using InControl;

namespace Alsatix.Monocles
{
	public class VibrationController : MonoBehaviour 
	{
		public static bool EnableVibration = true;
				
		bool _vibrating;
		float _strength;
		float _duration;
		float _time;
		
		public Player Player;
	
		public void Vibrate(float duration, float strength)
		{
			// Strength is scaled by the user setting, so a setting of 0 gives near-zero strength
			// and the call returns early.
			strength *= GameSettings.Vibration;
			
			if(!EnableVibration || MMath.Approx(strength, 0, 0.001f))
				return;
			
			// only change the vibration if no previous vibration
			// or it's stronger than the last frame - this prevents tugging
			if(!_vibrating || (_vibrating && (strength >= _strength)))
			{
				_strength = strength;
				_duration = duration;
				_time = 0f;
				_vibrating = true;
				
				InputDevice device = Player.GetDevice();
				device.Vibrate(_strength);
			}
		}
		
		void Update()
		{
			if(_vibrating)
			{
				_time += Time.deltaTime;
				if(_time >= _duration)
				{
					_vibrating = false;
					InputDevice device = Player.GetDevice();
					device.Vibrate(0f);
				}
			}
		}
	}
}
