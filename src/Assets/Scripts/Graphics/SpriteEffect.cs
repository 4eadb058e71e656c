/*
 * Plays a sprite animation once and destroys the object when the animator reports completion. When
 * SetSortOrder is on, the renderer's sort order is recomputed from the object's vertical position
 * on start and then every frame.
 */
using UnityEngine;
using Alsatix.Networking;

namespace Alsatix.Monocles
{
	public class SpriteEffect : MonocleBehavior
	{
		public SpriteAnimator Animator;
		public bool SetSortOrder;

		protected override void Start()
		{
			base.Start();
			Animator.Play();

      if (SetSortOrder)
      {
        SetOrder();
      }
		}

    void SetOrder()
    {
      // The map is fetched only on first need and reused after that.
      if (_map == null)
      {
        GetMap();
      }
      int order = Actor.CalculateSortOrder(_map, transform.position.y);

      if (order != Animator.Renderer.sortingOrder)
      {
        Animator.Renderer.sortingOrder = order;
      }
    }

    void Update()
    {
      if (SetSortOrder)
      {
        SetOrder();
      }
    }

		// Called via SendMessage() in SpriteAnimator
		void OnAnimationComplete(SpriteAnimator animator)
		{
			if (NetworkObj != null
				&& NetworkObj.IsRegistered
				&& NetworkManager.ResponsibleForObject(NetworkObj))
			{
				// A networked object that this peer is responsible for is also destroyed over the
				// network. The local object is destroyed in every case.
				NetworkManager.Destroy(gameObject);
			}

			Destroy(gameObject);
		}
	}
}
