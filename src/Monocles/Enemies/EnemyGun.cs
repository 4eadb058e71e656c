/*
 * Fires bullets for an owning enemy. While IsFiring is set, Update spawns one bullet per entry in
 * BulletAngles each time FireRate elapses, turned by the aim angle from SetAngle. Projectile guns
 * also show a timed muzzle flash and play a sound; stream guns only spawn bullets. Bullets take
 * the owner's map layer and a damage modifier from its loop count, and the gun's sprites stay two
 * sort orders above the owner.
 */
using System.IO;
using UnityEngine;

using Auditory;

namespace Alsatix.Monocles
{
public class EnemyGun : MonoBehaviour
{
	private float _angle;
	private float _sinceLastFire;
	private float _sinceMuzzleFlash;
	public GameObject Bullet;
	public float[] BulletAngles;
	public float FireRate;
	public string FireSFX;
	public float FlashDuration;
	public SpriteRenderer GunSprite;
	public bool IsFiring;
	public GameObject MuzzleFlash;
	public SpriteRenderer MuzzleFlashSprite;
	public float OriginOffset;
	public Enemy Owner;
	public Transform SpawnPoint;
	public GunType Type;

    private void Update()
    {
        switch (Type)
        {
            case GunType.Projectile: UpdateProjectileGun(); break;
			case GunType.Stream: UpdateStreamGun(); break;
        }

		UpdateOrder();
    }

    private void UpdateStreamGun()
    {
        if(ShouldFire())
		{
			FireStream();
		}
    }

    /// <summary>
    /// The timer grows only while below FireRate, so an idle gun can fire as soon as IsFiring turns
    /// on. Subtracting keeps the overshoot: with rate 0.2, a timer of 0.23 fires and carries 0.03.
    /// </summary>
    private bool ShouldFire()
	{
		if (_sinceLastFire < FireRate)
		{
			_sinceLastFire += Time.deltaTime;
		}
		if (IsFiring && _sinceLastFire >= FireRate)
		{
			_sinceLastFire -= FireRate;
			return true;
		}
		return false;
	}

	private void UpdateProjectileGun()
	{
		if (ShouldFire())
		{
			FireProjectile();
		}
		UpdateMuzzleFlash();
	}

	private void FireProjectile()
	{
		SpawnBullet();
		StartMuzzleFlash();
		PlayAudio();
	}

	private void FireStream()
	{
		SpawnBullet();
	}

	private void SpawnBullet()
	{
		foreach (var bulletAngle in BulletAngles)
		{
			GameObject go = Instantiate(Bullet);
			// Each bullet starts at a random point within OriginOffset of the spawn point.
			go.transform.position = SpawnPoint.position + (Vector3)(Random.insideUnitCircle * OriginOffset);
			go.transform.rotation = Quaternion.Euler(0, 0, _angle + bulletAngle);
			go.SetLayer(LayerMask.NameToLayer("projectile"), gameObject.layer, false);
			Bullet b = go.GetComponent<Bullet>();
			b.ShotBy = Owner.gameObject;
			b.SetMapLayer(gameObject.layer);
			// Bullet damage scales by 1 + the owner's loop count, matching the enemy's melee
			// damage.
			b.SetDamageModifier(1 + Owner.GetLoopCount());
		}
    }

    private void PlayAudio()
	{
		SoundEffect se = Catalog<SoundEffect>.GetEntryByName(FireSFX);
		se.Play(GetComponent<AudioSource>());
	}

	private void StartMuzzleFlash()
	{
		if (MuzzleFlash == null)
		{
			return;
		}
		_sinceMuzzleFlash = 0;
		MuzzleFlash.SetActive(true);
	}

	/// <summary>
	/// Only projectile guns call this; the flash hides once FlashDuration has passed since
	/// StartMuzzleFlash.
	/// </summary>
	private void UpdateMuzzleFlash()
	{
		if (MuzzleFlash == null)
		{
			return;
		}
		_sinceMuzzleFlash += Time.deltaTime;
		if (_sinceMuzzleFlash >= FlashDuration)
		{
			MuzzleFlash.SetActive(false);
		}
    }



    public void SetAngle(float angle)
	{
		_angle = angle;
		UpdateView();
    }

    public float GetAngle()
    {
        return _angle;
    }

    public void UpdateView()
	{
		var a = _angle;
		// Left-facing angles are mirrored to the right half, e.g. 120 becomes −300, which points
		// the same way as 60.
		if (a > 90 && a < 270)
		{
			a += 180;
			a = -a;
		}
		transform.localRotation = Quaternion.Euler(0, 0, a);
		if (!(_angle > 90 && _angle < 270))
		{
			transform.localScale = Vector3.one;
		}
	}

	private void UpdateOrder()
	{
		int sortOrder = Owner.Renderer.sortingOrder;
		// Gun and flash sprites are drawn two orders above the owner's sprite each frame.
		GunSprite.sortingOrder = sortOrder + 2;
		if (MuzzleFlashSprite != null)
		{
			MuzzleFlashSprite.sortingOrder = sortOrder + 2;
		}
    }

    public void StartFiring()
    {
        IsFiring = true;
    }

	public void StartFiring(float angle)
	{
		SetAngle(angle);
		IsFiring = true;
	}

	public void StopFiring()
    {
        IsFiring = false;
    }
}
}
