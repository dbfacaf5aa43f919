using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Builds objects as the engine loads a scene: an object made inactive gets its components and
    /// serialized fields before it is activated.
    /// </summary>
    internal static class Scene
    {
        public static GameObject Object(string name, Transform parent = null, bool active = true)
        {
            var gameObject = new GameObject(name);
            gameObject.SetActive(active);
            gameObject.transform.SetParent(parent);
            return gameObject;
        }

        public static T Add<T>(GameObject gameObject, params (string field, object value)[] fields)
            where T : Component, new()
        {
            var component = gameObject.AddComponent<T>();
            foreach (var (field, value) in fields)
            {
                Inspector.Set(component, field, value);
            }
            return component;
        }
    }
}
