/*
 * Base component whose subclasses define how a given target GameObject is stunned.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    public abstract class StunHandlerBase : MonoBehaviour
    {
        public abstract void StunTarget(GameObject target);
    }
}
