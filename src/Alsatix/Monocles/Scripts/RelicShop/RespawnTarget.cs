/*
 * Marks a dead player with a hittable object. SetPlayer runs directly or by RPC through
 * CallSetPlayer. It finds the player by number and parents this object just above them. Update
 * keeps that player on a dead animation chosen by whether shared lives remain. When this object
 * dies with lives left, one life is spent, the player is resurrected and the marker is removed;
 * with none left, the marker heals itself and stays.
 */
using BetterTags;
using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles
{
	public class RespawnTarget : MonocleBehavior
	{	
		public Player ToRespawn;
		
		protected void Die()
		{
			// respawn the player if lives are available
			if(PersistentGameInfo.Instance.LivesAvailable())
			{
				PersistentGameInfo.Instance.CallIncrementLives(-1);
				ToRespawn.Ressurect();
				
				// Only the side responsible for a networked object destroys it through the network
				// manager; every other case destroys it locally.
				if(NetworkManager.IsNetworkedGame && NetworkManager.ResponsibleForObject(NetworkObj))
				{
					NetworkManager.Destroy(gameObject);
				}
				else
				{
					Destroy(gameObject);
				}
			}
			// otherwise, just revivify
			else
			{
				Destroyable dest = GetComponent<Destroyable>();
				dest.CallAddHealth(dest.HP);
				// Clearing IsDead after refilling health lets the marker be hit and killed again.
				dest.IsDead = false;
			}
		}
		
		protected void OnHit(HitData hd)
		{
			Destroyable dest = ToRespawn.GetComponent<Destroyable>();
			dest.CallFlash(dest.FlashColor, dest.FlashTime, true);
		}
		
		protected void OnFalseHit()
		{
			// no op
		}
		
		public void CallSetPlayer(int idx)
		{
			if(NetworkManager.IsNetworkedGame && NetworkManager.ResponsibleForObject(NetworkObj))
			{
				Rpc("SetPlayer", SendOptions.All, idx);
			}
			else
			{
				SetPlayer(idx);
			}
		}
		
		[OwnerRpc]
		void SetPlayer(int playerIdx)
		{
			// find the player that matches the index
			var players = TagSystem.AllGameObjectsForTag("player");
			foreach(var player in players)
			{
				Player p = player.GetComponent<Player>();
				if(p.GetPlayerNumber() == playerIdx)
				{
					ToRespawn = p;
					transform.parent = ToRespawn.transform;
					transform.localPosition = new Vector3(0, 0.5f, 0);
					break;
				}
			}
		}
		
		void Update()
		{
			// dead text
			if(PersistentGameInfo.Instance.LivesAvailable())
			{
				ToRespawn.CallChangeAnimation("dead-with-lives", true);
			}
			else
			{
				ToRespawn.CallChangeAnimation("dead-no-lives", true);
			}
		}
	}
}
