using UnityEngine;
using Alsatix.Monocles;

public class DirectionIndicatorManager : MonoBehaviour
{
    public GameObject IndicatorPrefab;

    /// <summary>
    /// Adds a new object to track
    /// </summary>
    /// <param name="track">Object to track</param>
    /// <param name="subSprite">Specific sprite that shows behind the indicator</param>
    /// <returns>The game object representing the newly created indicator</returns>
    public GameObject AddNewIndicator(GameObject track, Sprite subSprite)
    {
		var obj = Instantiate(IndicatorPrefab, Vector3.zero, Quaternion.identity);
        // Parented to the manager; the indicator sets its own world position every LateUpdate.
        obj.transform.parent = transform;

        var indicator = obj.GetComponent<DirectionIndicator>();
		// Camera.main is read once here, so a later main camera change is not picked up.
		indicator.SetData(track, Camera.main, subSprite);

        return obj;
    }
}
