/*
 * Switches which character models are visible when the outlook service reports a change, and for
 * Cody binds a pooled skinned renderer to the character's skeleton. When enableEvent is set,
 * OnEnable reads the current index from CharacterOutLookService, applies it through ChangeOutLook,
 * and then subscribes that same method, and OnDisable unsubscribes it. The Cody path takes one
 * renderer from CharacterOutlookSystem and hands it to TransferSkinMesh, which rebinds its bones
 * by name. SetModelActive and Copy are separate entry points that do not go through the service.
 */
namespace Undying
{
    using System.Collections.Generic;
    using UnityEngine;
    
    using Undying.Service;
    
    public class CharacterOutLookController : MonoBehaviour
    {
        /// <summary>
        /// When false, enabling this component neither applies the service's current outlook nor
        /// subscribes to its changes, so visibility is left to SetModelActive or the scene setup.
        /// </summary>
        [SerializeField] private bool enableEvent = true;
        
        [SerializeField] private MemberType memberType;
        [SerializeField] private GameObject[] models;
        [SerializeField] private GameObject[] rainCoatModels;
        


        /// <summary>
        /// Source and destination are read only by Copy and the two bone properties below.
        /// </summary>
        [SerializeField] private SkinnedMeshRenderer source;
        [SerializeField] private SkinnedMeshRenderer destination;

        /// <summary>
        /// The renderer taken from CharacterOutlookSystem's pool; once it is set, later
        /// ChangeOutLook calls do not take another one.
        /// </summary>
        private SkinnedMeshRenderer skinRend;

        void ChangeOutLook(int targetIndex)
        {
            for (int i = 0; i < models.Length; i++)
            {
                // Every model is switched on first, so a member type with no branch below ends
                // with all models visible.
                models[i].SetActive(true);
            }

            if (memberType == MemberType.Cody)
            {
                // The Cody branch indexes models[0] and models[1], so models needs at least two
                // entries for that member type.
                models[0].SetActive(false);
                models[1].SetActive(false);
                
                // One renderer is taken from the shared pool and kept on this character.
                if (skinRend == null && CharacterOutlookSystem.Instance.TryGetSkin("Cody_Dinor",out var renderer))
                {
                    skinRend = renderer;
                    // The pooled renderer is bound to the skeleton of the first model's renderer,
                    // so it moves with this character's bones.
                    TransferSkinMesh(skinRend, models[0].GetComponent<SkinnedMeshRenderer>());
                }
            }
        }

        /// <summary>
        /// Rebinds newSkin to oriSkin's skeleton, takes oriSkin's root bone, and parents newSkin
        /// under this controller.
        /// </summary>
        public void TransferSkinMesh(SkinnedMeshRenderer newSkin, SkinnedMeshRenderer oriSkin)
        {
            void TransferBone(SkinnedMeshRenderer fromSkin, SkinnedMeshRenderer toSkin)
            {
                var fromBones = fromSkin.bones;
                var toBones = new List<Transform>();

                toBones.AddRange(toSkin.bones);
                // Each target slot is replaced in place, so the bone order that the mesh weights
                // index into is unchanged. For example, a target with [Hip, Spine, Tail] and a
                // source with [Hip, Spine] becomes [source Hip, source Spine, old Tail].
                for (var iBone = 0; iBone < toBones.Count; iBone++)
                {
                    Transform workBone = null;

                    // search source bone
                    foreach (var fromBone in fromBones)
                    {
                        if (fromBone.name == toBones[iBone].name)
                        {
                            workBone = fromBone;
                            break;
                        }
                    }

                    if (workBone != null)
                    {
                        Debug.Log("Copy:" + toBones[iBone].name);
                        toBones[iBone] = workBone;
                    }
                }
                // The edited list has to be written back as a new array, because changing the list
                // does not alter the renderer.
                toSkin.bones = toBones.ToArray();
            }
            
            
            TransferBone(oriSkin,newSkin);
            newSkin.rootBone = oriSkin.rootBone;
            // Parenting under this object keeps the renderer's GameObject inside the character's
            // hierarchy.
            newSkin.transform.SetParent(this.transform);
        }


        void OnEnable()
        {
            if (enableEvent)
            {
                RegistEvent();            
            }

        }

        void OnDisable()
        {
            if (enableEvent)
            {
                UnRegistEvent();            
            }
        }

        /// <summary>
        /// The current index is applied before subscribing, so the character shows its outlook as
        /// soon as it is enabled rather than after the next change.
        /// </summary>
        void RegistEvent()
        {
            var index = CharacterOutLookService.GetOutLookIndex(memberType);
            ChangeOutLook(index);
            CharacterOutLookService.RegistEvent(memberType, this.ChangeOutLook);
        }

        void UnRegistEvent()
        {
            CharacterOutLookService.UnRegistEvent(memberType, this.ChangeOutLook);
        }

        /// <summary>
        /// Shows only models[index] and hides every raincoat model. An index outside 0..Length-1
        /// hides all models.
        /// </summary>
        public void SetModelActive(int index)
        {
            for (int i = 0; i < models.Length; i++)
            {
                models[i].transform.gameObject.SetActive(i == index);
            }

            for (int i = 0; i < rainCoatModels.Length; i++)
            {
                rainCoatModels[i].transform.gameObject.SetActive(false);
            }
        }

        public int ModelLength => models.Length;

        /// <summary>
        /// Null when no source renderer is assigned; the same rule holds for DestinationBones.
        /// </summary>
        Transform[] SourceBones => source == null ? null : source.bones;


        Transform[] DestinationBones => destination == null ? null : destination.bones;

        /// <summary>
        /// Uses the same name-matching rebind as TransferBone, from source onto destination,
        /// without changing the root bone or parent. Both fields must be assigned or this throws.
        /// </summary>
        void Copy()
        {
            var fromBones = source.bones;
            var toBones = new List<Transform>();

            toBones.AddRange(destination.bones);
            for (var iBone = 0; iBone < toBones.Count; iBone++)
            {
                Transform workBone = null;

                // search source bone
                foreach (var fromBone in fromBones)
                {
                    if (fromBone.name == toBones[iBone].name)
                    {
                        workBone = fromBone;
                        break;
                    }
                }

                if (workBone != null)
                {
                    Debug.Log("Copy:" + toBones[iBone].name);
                    toBones[iBone] = workBone;
                }
            }

            destination.bones = toBones.ToArray();
        }
        
    }
}
