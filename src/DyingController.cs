/*
 * Drives two progress bars shown while a character is dying by writing a "_Progress" float into
 * each sprite renderer's material property block. Awake creates both blocks, seeded with the
 * renderers' current values. EnterDying activates the object and resets rescue progress to 0, and
 * ExitDying hides the object.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    public class DyingController : MonoBehaviour
    {
        /// <summary>
        /// FormerlySerializedAs keeps the reference that was saved under the field's earlier name.
        /// </summary>
        [SerializeField , FormerlySerializedAs("progressSpriteRenderer")] private SpriteRenderer dyingProgressSpriteRenderer;
        [SerializeField] private SpriteRenderer rescueProgressSpriteRenderer;

        private MaterialPropertyBlock _dyingProgressMaterialPropertyBlock;
        private MaterialPropertyBlock _rescueProgressMaterialPropertyBlock;

        private void Awake()
        {
            _dyingProgressMaterialPropertyBlock = new MaterialPropertyBlock();
            dyingProgressSpriteRenderer.GetPropertyBlock(_dyingProgressMaterialPropertyBlock);
            
            _rescueProgressMaterialPropertyBlock = new MaterialPropertyBlock();
            rescueProgressSpriteRenderer.GetPropertyBlock(_rescueProgressMaterialPropertyBlock);
        }

        public void EnterDying()
        {
            gameObject.SetActive(true);
            // Activating first matters: if this is the object's first activation, Awake runs and
            // creates the blocks, so the reset to 0 is not dropped.
            UpdateRescueProgress(0);
        }

        /// <summary>
        /// 更新残余时间百分比
        /// </summary>
        /// <param name="remainTimePercent">range [1,0]</param>
        public void UpdateDyingProgress(float remainTimePercent)
        {
            // Until Awake has run the block is null, so updates sent while the object has never
            // been active are ignored.
            if(_dyingProgressMaterialPropertyBlock == null) return;
            
            _dyingProgressMaterialPropertyBlock.SetFloat("_Progress",remainTimePercent);
            dyingProgressSpriteRenderer.SetPropertyBlock(_dyingProgressMaterialPropertyBlock);
        }

        /// <summary>
        /// 设置救援进度
        /// </summary>
        /// <param name="progress">range[0,1]</param>
        public void UpdateRescueProgress(float progress)
        {
            if(_rescueProgressMaterialPropertyBlock == null) return;

            _rescueProgressMaterialPropertyBlock.SetFloat("_Progress",progress);
            rescueProgressSpriteRenderer.SetPropertyBlock(_rescueProgressMaterialPropertyBlock);
        }
        
        
        public void ExitDying()
        {
            gameObject.SetActive(false);
        }
    }
}
