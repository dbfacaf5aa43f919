/*
 * Checks three runtime data holders through their public methods only. A DyingController's two
 * progress bars must leave a shared property block alone until EnterDying, and after that write
 * only their own _Progress. A SkillRuntimeDatabase must keep levels and per-skill counters as
 * independent data after CopyTo. A TrickRunTimeDatabase must move trick names between its locked,
 * unlocked, equipped and unequipped lists without duplicating them.
 */
using UnityEngine;
using Undying;
using Xunit;

namespace Tests
{
    public class DataTests
    {
        /// <summary>
        /// GetPropertyBlock fills the block that is passed in, so each read goes through a fresh
        /// block and returns whatever _Progress the renderer holds right now.
        /// </summary>
        private static float Progress(SpriteRenderer renderer)
        {
            var block = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(block);
            return block.GetFloat("_Progress");
        }

        [Fact]
        public void DyingBarsKeepTheirBlocksAndMoveApart()
        {
            var dyingBar = Scene.Object("dying").AddComponent<SpriteRenderer>();
            var rescueBar = Scene.Object("rescue").AddComponent<SpriteRenderer>();
            // Both bars start with one block holding _Color 3 and _Progress 0.7, so later asserts
            // can tell whether the controller kept those values or rewrote them.
            var held = new MaterialPropertyBlock();
            held.SetFloat("_Color", 3);
            held.SetFloat("_Progress", 0.7f);
            dyingBar.SetPropertyBlock(held);
            rescueBar.SetPropertyBlock(held);
            // The object starts inactive so the two renderer fields are assigned before the
            // controller's first activation.
            var gameObject = Scene.Object("dyingController", active: false);
            var controller = Scene.Add<DyingController>(gameObject,
                ("dyingProgressSpriteRenderer", dyingBar), ("rescueProgressSpriteRenderer", rescueBar));

            // Before EnterDying, an update of 0.2 must not reach either bar: both still read the
            // shared 0.7.
            controller.UpdateDyingProgress(0.2f);
            controller.UpdateRescueProgress(0.2f);
            Assert.Equal(0.7f, Progress(dyingBar));
            Assert.Equal(0.7f, Progress(rescueBar));

            // EnterDying must activate the controller's object and zero only the rescue bar, while
            // the dying bar keeps 0.7.
            controller.EnterDying();
            Assert.True(gameObject.activeSelf);
            Assert.Equal(0f, Progress(rescueBar));
            Assert.Equal(0.7f, Progress(dyingBar));

            // After entering, each update lands on its own bar (0.4 and 0.9), so the bars no
            // longer show one shared value.
            controller.UpdateDyingProgress(0.4f);
            controller.UpdateRescueProgress(0.9f);
            Assert.Equal(0.4f, Progress(dyingBar));
            Assert.Equal(0.9f, Progress(rescueBar));
            // _Color still reading 3 shows the update edits the existing block instead of
            // replacing it with one that holds only _Progress.
            var block = new MaterialPropertyBlock();
            dyingBar.GetPropertyBlock(block);
            Assert.Equal(3f, block.GetFloat("_Color"));
        }

        [Fact]
        public void SkillLevelsAndCountersCopyApart()
        {
            var database = new SkillRuntimeDatabase();
            // An unknown skill reads as level 0 instead of failing.
            Assert.Equal(0, database.GetSkillLevel("dash"));
            database.SetSkillLevel("dash", 2);
            // Two records for jump and one for run give counters 2 and 1, so each call adds one to
            // the named counter.
            database.RecordSkillUnlockCounter("dash", "jump");
            database.RecordSkillUnlockCounter("dash", "jump");
            database.RecordSkillUnlockCounter("dash", "run");
            Assert.Equal(2, database.GetSkillLevel("dash"));
            Assert.Equal(2, database.GetSkillCounter("dash", "jump"));
            Assert.Equal(1, database.GetSkillCounter("dash", "run"));

            // The target already has a kick entry before CopyTo, and the last assert checks it
            // survives, so CopyTo merges into the target rather than clearing it.
            var copy = new SkillRuntimeDatabase();
            copy.SetSkillLevel("kick", 1);
            database.CopyTo(copy);
            // Changes made after the copy must not cross over. The copy's dash becomes level 5
            // with jump 3, while the source stays at level 2 with jump 2. The source's run becomes
            // 2 while the copy's run stays 1.
            copy.SetSkillLevel("dash", 5);
            copy.RecordSkillUnlockCounter("dash", "jump");
            database.RecordSkillUnlockCounter("dash", "run");
            Assert.Equal(2, database.GetSkillLevel("dash"));
            Assert.Equal(2, database.GetSkillCounter("dash", "jump"));
            Assert.Equal(3, copy.GetSkillCounter("dash", "jump"));
            Assert.Equal(1, copy.GetSkillCounter("dash", "run"));
            Assert.Equal(1, copy.GetSkillLevel("kick"));

            // An entry whose counters dictionary is null must read as 0 and must copy into an
            // empty, non-null counter collection.
            database.GetOrCreateSkillData("saved").counters = null;
            Assert.Equal(0, database.GetSkillCounter("saved", "jump"));
            database.CopyTo(copy);
            Assert.Empty(copy.skillDataDic["saved"].counters);
        }

        [Fact]
        public void TricksUnlockAndMoveBetweenEquipLists()
        {
            var database = new TrickRunTimeDatabase();
            database.AddLockedTrick("smoke");
            Assert.True(database.TryGetLockedTrick("smoke"));
            database.UnlockTrick("smoke");
            // Adding the name again after UnlockTrick must not return it to the locked tricks.
            database.AddLockedTrick("smoke");
            Assert.False(database.TryGetLockedTrick("smoke"));
            Assert.True(database.TryGetUnLockedTrick("smoke"));

            database.AddUnEquipActiveTrick("smoke");
            // Equipping twice, then re-adding to unequipped, still leaves exactly one equipped
            // entry and an empty unequipped list.
            database.EquipActiveTrick("smoke");
            database.EquipActiveTrick("smoke");
            database.AddUnEquipActiveTrick("smoke");
            Assert.Equal(new[] { "smoke" }, database.equipedActiveTrick);
            Assert.Empty(database.unEquipedActiveTrick);
            database.UnEquipActiveTrick("smoke");
            // The second UnEquip changes nothing, so the name appears only once in the unequipped
            // list.
            database.UnEquipActiveTrick("smoke");
            Assert.Empty(database.equipedActiveTrick);
            Assert.Equal(new[] { "smoke" }, database.unEquipedActiveTrick);

            // The passive lists must move a name the same way the active ones do.
            database.AddUnEquipPassiveTrick("shield");
            database.EquipPassiveTrick("shield");
            Assert.Equal(new[] { "shield" }, database.equipedPassiveTrick);
            Assert.Empty(database.unEquipedPassiveTrick);
            database.UnEquipPassiveTrick("shield");
            Assert.Empty(database.equipedPassiveTrick);
            Assert.Equal(new[] { "shield" }, database.unEquipedPassiveTrick);
        }
    }
}
