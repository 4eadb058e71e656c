using System.Collections.Generic;

namespace Alsatix.Monocles
{
    public class Item : ICatalogEntry, IModResource
    {
        public string Name;
        public string VisibleName;
        public string Description;
        public bool ReviveOnDeath;
        public List<RelicEffect> Effects;
        public string source;

        private Inventory _inventory;

        public string GetName()
        {
            return Name;
        }

        public string GetModFile()
        {
            return source;
        }

        public Item Clone()
        {
            return (Item)MemberwiseClone();
        }

        public void SetInventory(Inventory inventory)
        {
            _inventory = inventory;
        }

        public float ApplyToStat(float baseVal, EffectStatOptions stat)
        {
            if (Effects == null)
                return baseVal;

            foreach (RelicEffect effect in Effects)
            {
                if (effect.Modifies == EffectModifiesOptions.PlayerStat && effect.Stat == stat)
                    baseVal *= effect.Change;
            }
            return baseVal;
        }

        public float ApplyToGunStat(float baseVal, GunType type, EffectStatOptions stat)
        {
            if (Effects == null)
                return baseVal;

            foreach (RelicEffect effect in Effects)
            {
                if (effect.Modifies == EffectModifiesOptions.Gun && effect.Stat == stat &&
                    (effect.GunType == "all" || effect.GunType == type.ToString()))
                    baseVal *= effect.Change;
            }
            return baseVal;
        }

        public bool ApplyOnDeath(Player player)
        {
            if (!ReviveOnDeath)
                return false;

            _inventory.CallConsumeItem(Name);
            return true;
        }

        public bool Validate(List<ValidationError> errors)
        {
            bool isValid = true;
            if (string.IsNullOrEmpty(Name))
            {
                isValid = false;
                errors.Add(new ValidationError(this, "invalid Name property"));
            }

            if (string.IsNullOrEmpty(VisibleName))
            {
                isValid = false;
                errors.Add(new ValidationError(this, "invalid VisibleName property"));
            }

            return isValid;
        }
    }
}
