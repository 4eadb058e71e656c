/*
 * Builds a weapon from a mod's JSON index. A new GameObject named baseModName-modName, left
 * inactive, gets a Gun component filled from the "gun" object and a child spawn point. The mod's
 * resources are then loaded from the "resources" entry relative to path, and the caller receives
 * the object still inactive.
 */
using Alsatix.Monocles;
using TinyJSON;
using UnityEngine;


public class WeaponLoader : BaseLoader
{
    public static GameObject LoadWeaponMod(Variant indexObj, string baseModName, string modName, string path)
    {
        var root = indexObj as ProxyObject;
        var weapon = new GameObject($"{baseModName}-{modName}");
        weapon.SetActive(false);

        var structure = root["gun"];
        // Set top-level properties
        weapon.transform.position = ReadPosition(structure["position"]);

        var gun = weapon.AddComponent<Gun>();
        gun.Type = ReadEnumType<GunType>(structure["type"]);
        gun.FireRate = (float)structure["fire_rate"];
        gun.TimePerFuel = (float)structure["time_per_fuel"];
        gun.BulletAngles = ReadArray<float>(structure["bullet_angles"]);
        gun.SpawnPoint = CreateSpawnPoint(weapon, ReadPosition(structure["spawn_point"]));
        gun.FlashDuration = (float)structure["flash_duration"];
        gun.OriginOffset = (float)structure["origin_offset"];
        gun.ShakeDuration = (float)structure["shake_duration"];
        gun.ShakeAmount = (float)structure["shake_amount"];
        gun.SelectedSprite = (string)structure["selected_sprite"];
        gun.UnselectedSprite = (string)structure["unselected_sprite"];

        // Load resources
        LoadResources(root["resources"], baseModName, path);
        
        return weapon;
    }

    /// <summary>
    /// The spawn point's position is local to the weapon, and it has no rotation.
    /// </summary>
    private static Transform CreateSpawnPoint(GameObject parent, Vector3 position)
    {
        var result = new GameObject("spawn point");
        result.transform.parent = parent.transform;
        result.transform.localPosition = position;
        result.transform.localRotation = Quaternion.identity;

        return result.transform;
    }
}
