using System.Collections.Generic;
using UnityEngine;

namespace Alsatix.Monocles
{
	public enum LootType
	{
		Unknown,
		Coins,
		Gun,
		Health,
		Item,
		Relic
	}

	public enum LootTier
	{
		None,
		Common,
		Uncommon,
		Rare
	}

	public enum LootTableEntryType
	{
		Item,
		Table,
		NoDrop
	}

	public enum AttachmentType
	{
		Particle,
		Sprite
	}

	public class Attachment
	{
		public AttachmentType Type;
		public string Name;
		public Vector3 Offset;

		public void SpawnAttachment(GameObject parent)
		{
			GameObject go = new GameObject (Name);
			go.transform.SetParent (parent.transform, false);
			go.transform.localPosition = Offset;
			switch (Type) {
			case AttachmentType.Particle:
				go.AddComponent<DataDrivenParticleEffect> ().Data = Catalog<ParticleData>.GetEntryByName (Name);
				break;
			case AttachmentType.Sprite:
				go.AddComponent<SpriteRenderer> ().sprite = SpriteCatalog.Instance.GetSprite (Name);
				break;
			}
		}
	}

	public class Loot : ICatalogEntry, IModResource
	{
		public string Name;
		public string VisibleName;
		public LootType LootType;
		public LootTier Tier;
		public string SpriteName;
		public string AnimationName;
		public string PickupSFX;
		public bool AutoPickup = true;
		public int Cost;
		public float Radius;
		public int CoinAmount;
		public float HealthAmount;
		public string GunType;
		public string RelicType;
		public string ItemType;
		public List<Attachment> Attachments;
		public string source;

		public string GetName()
		{
			return Name;
		}

		public string GetModFile()
		{
			return source;
		}

		public bool Validate(List<ValidationError> errors)
		{
			int count = errors.Count;
			if (string.IsNullOrEmpty (Name)) {
				errors.Add (new ValidationError (this, "invalid Name property"));
			}
			if (!string.IsNullOrEmpty (SpriteName) && SpriteCatalog.Instance.GetSprite (SpriteName) == null) {
				errors.Add (new ValidationError (this, "invalid SpriteName property"));
			}
			if (!string.IsNullOrEmpty (AnimationName) && Catalog<SpriteAnimation>.GetEntryByName (AnimationName) == null) {
				errors.Add (new ValidationError (this, "invalid AnimationName property"));
			}
			if (!string.IsNullOrEmpty (PickupSFX) && !Catalog<Auditory.SoundEffect>.ContainsKey (PickupSFX)) {
				errors.Add (new ValidationError (this, "invalid PickupSFX property"));
			}
			if (LootType == LootType.Relic && (string.IsNullOrEmpty (RelicType) || Catalog<Relic>.GetEntryByName (RelicType) == null)) {
				errors.Add (new ValidationError (this, "invalid RelicType property"));
			}
			if (LootType == LootType.Item && (string.IsNullOrEmpty (ItemType) || Catalog<Item>.GetEntryByName (ItemType) == null)) {
				errors.Add (new ValidationError (this, "invalid ItemType property"));
			}
			if (LootType == LootType.Gun && string.IsNullOrEmpty (GunType)) {
				errors.Add (new ValidationError (this, "invalid GunType property"));
			}
			return errors.Count == count;
		}
	}
}
