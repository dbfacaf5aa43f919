/*
 * Tracks a character's tricks in separate collections: locked ids mapped to a counter record,
 * unlocked ids, and equipped and unequipped lists for both active and passive tricks.
 * AddLockedTrick skips ids that are already locked or unlocked, and UnlockTrick moves an id from
 * locked to unlocked. The equip and unequip methods move an id between the two lists of a pair
 * without creating duplicates and accept ids never added before. Nothing here ties equipping to
 * unlock state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    [System.Serializable]
    public class TrickRunTimeDatabase
    {
        //存储当前角色所拥有的Trick（包含已经解锁或装备的）
        //key：TrickId
        public Dictionary<string, TrickData> lockedTrick = new Dictionary<string, TrickData>();
        /// <summary>
        /// Lists are searched with Contains, so each check is linear in list length.
        /// </summary>
        public List<string> unlockedTrick = new List<string>();
        public List<string> equipedActiveTrick = new List<string>();
        public List<string> equipedPassiveTrick = new List<string>();
        public List<string> unEquipedActiveTrick = new List<string>();
        public List<string> unEquipedPassiveTrick = new List<string>();

        //增加未解锁的Trick
        public void AddLockedTrick(string trickId)
        {
            //只有trick不存在与locked和unlocked两个列表中时，才被添加进去
            if (!lockedTrick.ContainsKey(trickId) && !unlockedTrick.Contains(trickId))
            {
                // A new locked trick starts with trickCounter 0.
                lockedTrick.Add(trickId, new TrickData());
            }
        }

        //移除未解锁的Trick
        private void RemoveLockedTrick(string trickId)
        {
            if (lockedTrick.ContainsKey(trickId))
            {
                lockedTrick.Remove(trickId);
            }
            else
            {
                // A missing id is only logged, not treated as an error.
                Debug.Log("lockedTrick列表中不存在这个Trick");
            }
        }

        //增加解锁后的Trick
        private void AddUnlockedTrick(string trickId)
        {
            if (!unlockedTrick.Contains(trickId))
            {
                // Through UnlockTrick the id is already gone from the locked map, so this second
                // removal logs the not-present message and then the id is added to unlocked.
                RemoveLockedTrick(trickId);
                unlockedTrick.Add(trickId);
            }
        }

        //解锁Trick的方法
        public void UnlockTrick(string trickId)
        {
            RemoveLockedTrick(trickId);
            AddUnlockedTrick(trickId);
        }

        public void AddUnEquipActiveTrick(string trickId)
        {
            // An id already equipped is not added as unequipped, which keeps each pair of lists
            // disjoint; the passive version follows the same rule.
            if (!unEquipedActiveTrick.Contains(trickId) && !equipedActiveTrick.Contains(trickId))
            {
                unEquipedActiveTrick.Add(trickId);
            }
        }

        public void AddUnEquipPassiveTrick(string trickId)
        {
            if (!unEquipedPassiveTrick.Contains(trickId) && !equipedPassiveTrick.Contains(trickId))
            {
                unEquipedPassiveTrick.Add(trickId);
            }
        }

        public void EquipActiveTrick(string trickId)
        {
            // The id ends up in the equipped list only, whether or not it was previously listed as
            // unequipped.
            if (!equipedActiveTrick.Contains(trickId))
            {
                equipedActiveTrick.Add(trickId);
            }

            if (unEquipedActiveTrick.Contains(trickId))
            {
                unEquipedActiveTrick.Remove(trickId);
            }
        }

        public void UnEquipActiveTrick(string trickId)
        {
            if (equipedActiveTrick.Contains(trickId))
            {
                equipedActiveTrick.Remove(trickId);
            }

            // The inverse of EquipActiveTrick: the id ends up in the unequipped list only, even if
            // it was never equipped.
            if (!unEquipedActiveTrick.Contains(trickId))
            {
                unEquipedActiveTrick.Add(trickId);
            }
        }

        public void EquipPassiveTrick(string trickId)
        {
            if (!equipedPassiveTrick.Contains(trickId))
            {
                equipedPassiveTrick.Add(trickId);
            }

            if (unEquipedPassiveTrick.Contains(trickId))
            {
                unEquipedPassiveTrick.Remove(trickId);
            }
        }
        
        public void UnEquipPassiveTrick(string trickId)
        {
            if (equipedPassiveTrick.Contains(trickId))
            {
                equipedPassiveTrick.Remove(trickId);
            }

            if (!unEquipedPassiveTrick.Contains(trickId))
            {
                unEquipedPassiveTrick.Add(trickId);
            }
        }
        
        /// <summary>
        /// 判断是否存在这个Trick
        /// </summary>
        /// <param name="trickId">trickid</param>
        /// <returns></returns>
        public bool TryGetLockedTrick(string trickId)
        {
            // Reports only whether the id is currently locked; no trick data is returned.
            return lockedTrick.ContainsKey(trickId);
        }

        public bool TryGetUnLockedTrick(string trickId)
        {
            // True once UnlockTrick has run for the id or the public list was edited directly.
            return unlockedTrick.Contains(trickId);
        }
    }

    [System.Serializable]
    public class TrickData
    {
        /// <summary>
        /// Set to 0 by the constructor; no method in this class changes it.
        /// </summary>
        public int trickCounter;

        public TrickData()
        {
            trickCounter = 0;
        }
    }
}
