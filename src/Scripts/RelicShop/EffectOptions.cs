namespace Alsatix.Monocles
{
	public enum EffectModifiesOptions
	{
		PlayerStat,
		Gun
	}

	public enum EffectStatOptions
	{
		AddEffect,
		Armor,
		BonusCoins,
		BulletLife,
		BulletSpeed,
		CoinPickupRange,
		ComboCooldown,
		ComboKillsRequired,
		Damage,
		DashRechargeTime,
		DashSpeed,
		EffectDuration,
		ExplosionRadius,
		FireRate,
		GunAngle,
		HealthPickup,
		HealthRegen,
		Knockback,
		MaxHP,
		MaxHits,
		Recoil,
		Speed
	}
}
