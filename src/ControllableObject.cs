/*
 * Base component for game objects, carrying a public string id.
 */
using UnityEngine;

namespace Telolet
{
    public class ControllableObject : MonoBehaviour
    {
        public string id;
    }
}
