/*
 * Declares an empty MonoBehaviour with no members.
 */
using UnityEngine;


namespace launchpadunity.utils {
    public class Utils : MonoBehaviour
    {
    } 
}
