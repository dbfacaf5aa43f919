/*
 * Stores a character's skill state, mapping each skill id to a level and a list of named counters.
 * Set, Record and counter reads go through GetOrCreateSkillData, so they create an empty entry for
 * an unknown skill, while GetSkillLevel does not. CounterAdd keeps at most one entry per counter
 * id and starts a new one at 1. CopyTo deep-copies every entry into another database.
 */
namespace Undying
{
 using System;
    using System.Collections.Generic;
    using System.Linq;
    //玩家角色技能系统的数据库
    [System.Serializable]
    public class SkillUnlockConditionRuntimeData
    {
        public string counterId;//行为ID
        public int counter;//计数
    }
    
    [System.Serializable]
    public class SkillRuntimeData
    {
        public int level;//技能等级
        /// <summary>
        /// CounterAdd and GetSkillCounter accept a null list here, recreating it or treating it as
        /// empty.
        /// </summary>
        public List<SkillUnlockConditionRuntimeData>counters = new List<SkillUnlockConditionRuntimeData>();

        public void CounterAdd(string counterId)
        {
            if (this.counters == null)
            {
                this.counters = new List<SkillUnlockConditionRuntimeData>();
            }
            
            // Takes the first entry with the id. Since CounterAdd never adds a second one,
            // repeated ids do not appear.
            var counterData = this.counters.FirstOrDefault(x => x.counterId == counterId);
            if (counterData != null)
            {
                // For example, two calls with the same id leave one entry with counter 2.
                counterData.counter += 1;
            }
            else
            {
                this.counters.Add(new SkillUnlockConditionRuntimeData()
                {
                    counterId = counterId,
                    counter = 1,
                });
            }
        }
        
        
    }
    
    [System.Serializable]
    public class SkillRuntimeDatabase
    {
        public Dictionary<string ,SkillRuntimeData>skillDataDic = new Dictionary<string, SkillRuntimeData>();//key:SkillId
        
        public int GetSkillLevel(string skillId)
        {
            if (skillDataDic.TryGetValue(skillId, out var skillData))
            {
                return skillData.level;
            }
            // An unknown skill reads as level 0 without adding an entry.
            return 0;
        }
        
        public void SetSkillLevel(string skillId, int level)
        {
            var skillData = GetOrCreateSkillData(skillId);
            skillData.level = level;
        }

        public void RecordSkillUnlockCounter(string skillId, string counterId)
        {
            var skillData = GetOrCreateSkillData(skillId);
            skillData.CounterAdd(counterId);
        }

        public SkillRuntimeData GetOrCreateSkillData(string skillId)
        {
            if (!skillDataDic.TryGetValue(skillId, out var skillData))
            {
                skillData = new SkillRuntimeData();
                skillDataDic[skillId] = skillData;
            }
            return skillData;
        }
        
        public int GetSkillCounter(string skillId, string counterId)
        {
            // Reading a counter for an unknown skill creates an empty entry for it and returns 0.
            var skillData = GetOrCreateSkillData(skillId);
            foreach (var counter in skillData.counters ?? new List<SkillUnlockConditionRuntimeData>())
            {
                if (counter.counterId == counterId)
                {
                    return counter.counter;
                }
            }
            return 0;
        }

        public void CopyTo(SkillRuntimeDatabase codySkillDatabase)
        {
            foreach (var pair in skillDataDic)
            {
                var skillId = pair.Key;
                var skillData = pair.Value;

                // A fresh SkillRuntimeData already has an empty counters list, so the Adds below
                // do not need a null check.
                var newSkillData = new SkillRuntimeData();
                newSkillData.level = skillData.level;

                foreach (var counterData in skillData.counters ?? new List<SkillUnlockConditionRuntimeData>())
                {
                    var newCounterData = new SkillUnlockConditionRuntimeData();
                    newCounterData.counterId = counterData.counterId;
                    newCounterData.counter = counterData.counter;
                    newSkillData.counters.Add(newCounterData);
                }

                // Entries in the target with the same skill id are replaced, and target entries
                // with other ids are kept. The values are copied, so later changes to this
                // database do not reach the target.
                codySkillDatabase.skillDataDic[skillId] = newSkillData;
            }
        }
    }
}
