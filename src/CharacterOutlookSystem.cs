/*
 * Keeps a single scene-persistent instance that preloads skin prefabs and pools copies of their
 * SkinnedMeshRenderers per skin name. Awake keeps the first instance and destroys later
 * duplicates. For each configured skin it loads the path synchronously, instantiates an inactive
 * holder under itself, and fills a stack with five renderer clones. TryGetSkin pops from that
 * stack, refills it with five more when it is empty, and returns false for names that were never
 * configured.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using SF;
using Object = UnityEngine.Object;

namespace Undying
{
    public class CharacterOutlookSystem : MonoBehaviour
    {
        private static CharacterOutlookSystem _instance;

        /// <summary>
        /// Null until the first instance's Awake has run, so callers need this object to be awake
        /// before they use it.
        /// </summary>
        public static CharacterOutlookSystem Instance => _instance;

        [SerializeField] private SkinInfo[] skinInfos;

        [Serializable]
        public struct SkinInfo
        {
            public string skinName;
            public string skinPath;
        }

        /// <summary>
        /// Each entry is an inactive instance of the skin prefab. Clones are parented under it, so
        /// they start inactive in the hierarchy.
        /// </summary>
        private Dictionary<string, GameObject> dic_skins = new Dictionary<string, GameObject>();

        /// <summary>
        /// Holds one renderer stack per skin name; it is filled alongside dic_skins and uses the
        /// same keys.
        /// </summary>
        private Dictionary<string, Stack<SkinnedMeshRenderer>> dic_render =
            new Dictionary<string, Stack<SkinnedMeshRenderer>>();

        private void Awake()
        {
            if (_instance != null)
            {
                // The whole GameObject of the duplicate is destroyed, not just this component.
                Destroy(this.gameObject);
            }
            else
            {
                _instance = this;
                SingletonAwake();
                DontDestroyOnLoad(this.gameObject);
            }
        }

        private void SingletonAwake()
        {
            foreach (var skinInfo in skinInfos)
            {
                // WaitForCompletion blocks until the asset has loaded. A null result skips the
                // skin, so TryGetSkin later returns false for its name.
                var skin = PureSingleton<SAssetsManager>.Instance.LoadAsset<GameObject>(skinInfo.skinPath).WaitForCompletion();

                if (skin != null)
                {
                    var ins = Object.Instantiate(skin, transform);
                    ins.gameObject.SetActive(false);

                    if (ins != null)
                    {
                        var skinName = skinInfo.skinName;
                        // Dictionary.Add throws on a repeated skinName, which stops the loop
                        // before the remaining skins are loaded.
                        dic_skins.Add(skinName, ins);


                        var stack = new Stack<SkinnedMeshRenderer>();
                        dic_render.Add(skinName, stack);
                        CreateSkin(skinName, stack);
                    }
                }
            }
        }

        public bool TryGetSkin(string skinName, out SkinnedMeshRenderer skinRenderer)
        {
            if (dic_render.TryGetValue(skinName, out var stack))
            {
                if (stack.Count > 0)
                {
                    skinRenderer = stack.Pop();
                    return true;
                }

                // An empty stack is refilled with a new batch before popping, so the pool grows by
                // five each time it runs out.
                CreateSkin(skinName, stack);
                if (stack.Count == 0)
                {
                    // If the refill added nothing, the failure is logged and no renderer is handed
                    // out.
                    Debug.LogError("Fail to Create " + skinName);
                    skinRenderer = null;
                    return false;
                }

                skinRenderer = stack.Pop();
                return true;
            }

            skinRenderer = null;
            return false;
        }

        void CreateSkin(string skinName, Stack<SkinnedMeshRenderer> stack)
        {
            if (dic_skins.TryGetValue(skinName, out var ins))
            {
                var render = ins.GetComponentInChildren<SkinnedMeshRenderer>();

                // Each batch adds five clones of the holder's first child renderer, all named
                // after the skin.
                for (int i = 0; i < 5; i++)
                {
                    var ren = Object.Instantiate(render, ins.transform);
                    ren.gameObject.name = skinName;
                    stack.Push(ren);
                }
            }
        }
    }
}
