/*
 * Forces the object's world rotation to Rotation every frame, after Update.
 */
using UnityEngine;

public class MaintainRotation : MonoBehaviour {
  public Vector3 Rotation;


  private void LateUpdate() {
    this.transform.rotation = Quaternion.Euler(this.Rotation);
  }
}
