// Stand-in for the UnityAtomsCustom package: string constants and tags that find their objects.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityAtomsCustom
{
    public class StringConstant : ScriptableObject
    {
        public string Value;
    }

    /// <summary>
    /// Holds an object's tags; they can be found while the component is enabled.
    /// </summary>
    public class AtomicTags : MonoBehaviour
    {
        private static readonly List<AtomicTags> enabledTags = new List<AtomicTags>();

        [SerializeField] private string[] tags = new string[0];

        private void OnEnable()
        {
            enabledTags.Add(this);
        }

        private void OnDisable()
        {
            enabledTags.Remove(this);
        }

        public static GameObject FindByTag(string tag)
        {
            return enabledTags.FirstOrDefault(t => t.tags.Contains(tag))?.gameObject;
        }
    }
}
