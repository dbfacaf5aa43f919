/*
 * Shows one head object out of a list of id-keyed head sets. On enable it subscribes
 * EnableHeadSetsEvent to CharacterOutLookService and then asks the service which sets are enabled.
 * After that, each event shows only the set whose id equals the id sent.
 */
namespace Undying
{
    using UnityEngine;
    
    using Undying.Service;
    
    public class CharacterOutLookControllerV2 : MonoBehaviour
    {
        [SerializeField] private Transform headNode = null;
        [SerializeField] private OutLookSet_Head[] headSets = null;
        [SerializeField] private ParticleSystem changeFX = null;
        /// <summary>
        /// If several sets are enabled, this holds the id of the last one in array order.
        /// EnableHeadSetsEvent does not update it.
        /// </summary>
        private string currentHeadSetId;

        private void OnEnable()
        {
            CharacterOutLookService.RegistEventV2(EnableHeadSetsEvent);
            CheckAllHead();
        }

        private void OnDisable()
        {
            CharacterOutLookService.UnRegistEventV2(EnableHeadSetsEvent);
        }

        /// <summary>
        /// Each head set is shown or hidden by the service's check; the enabled one is recorded as
        /// the current id.
        /// </summary>
        void CheckAllHead()
        {
            foreach (var headSet in headSets)
            {
                var enable = CharacterOutLookService.CheckHeadSetEnable(headSet._outlookId);
                headSet.headObject.SetActive(enable);
                if (enable)
                {
                    this.currentHeadSetId = headSet._outlookId;
                }
            }
        }

        /// <summary>
        /// An id that matches no head set hides every head.
        /// </summary>
        public void EnableHeadSetsEvent(string setId)
        {
            foreach (var headSet in headSets)
            {
                var enable = headSet._outlookId == setId;
                headSet.headObject.SetActive(enable);
            }
        }
    }

    /// <summary>
    /// Pairs an outlook id with its head object so the list can be edited in the inspector.
    /// </summary>
    [System.Serializable]
    public class OutLookSet_Head
    {
        public string _outlookId;
        public GameObject headObject;
    }
}
