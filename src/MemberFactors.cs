/*
 * Public per-member multipliers for speeds, ranges, times, costs and damage; every one defaults to
 * 1, which leaves the base value unchanged.
 */
namespace Undying
{
    /// <summary>
    /// A class, so every holder of the same instance sees changes made to its fields.
    /// </summary>
    public class MemberFactors
    {
        public float ActionValueRecoverySpeedFactor = 1; //action value恢复速度
        public float WalkSpeedFactor = 1; //移动速度

        public float SightRangeFactor = 1; //感知范围

        public float CollectTimeFactor = 1; //采集花费时间

        public float CollectApFactor = 1; //采集花费体力

        public float HarvestTimeFactor = 1; //采矿花费时间

        public float HarvestApFactor = 1; //采矿花费体力

        public float UnlockTimeFactor = 1; //解锁花费时间（解锁门）

        public float UnlockApFactor = 1; //解锁花费体力（解锁门）

        public float CraftTimeFactor = 1; //制造花费时间

        public float CraftApFactor = 1; //制造花费体力

        public float EnduranceChangeFactor = 1; //耐力值消耗倍率。<1则消耗更少，>1则消耗更多

        public float DamageFactor = 1; //伤害值倍率

        public float AttackIntervalFactor = 1; //攻击间隔倍率

        public float ApCostFactor = 1; //通用体力消耗倍率

    }
}
