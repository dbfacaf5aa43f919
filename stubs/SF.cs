// Stand-in for the SF framework: singletons and an asset manager that gives the assets the host registered
// (in the engine, the project's asset files).
using System.Collections.Generic;
using UnityEngine;

namespace SF
{
    public static class PureSingleton<T> where T : new()
    {
        public static T Instance { get; } = new T();
    }

    public class SAssetsManager
    {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public void Register(string path, Object asset)
        {
            assets[path] = asset;
        }

        public AssetHandle<T> LoadAsset<T>(string path) where T : Object
        {
            assets.TryGetValue(path, out var asset);
            return new AssetHandle<T>(asset as T);
        }
    }

    public readonly struct AssetHandle<T>
    {
        private readonly T result;

        public AssetHandle(T result)
        {
            this.result = result;
        }

        public T WaitForCompletion()
        {
            return result;
        }
    }
}
