/*
 * Empty MonoBehaviour component with no fields or methods.
 */
using UnityEngine;

namespace Alsatix.Monocles {
  public class Key : MonoBehaviour {

  }

}
