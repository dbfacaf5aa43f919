/*
 * Tests skin and head swapping driven through CharacterOutLookService. A static constructor
 * registers two skin prefabs with the asset manager and starts one CharacterOutlookSystem whose
 * third skin info points at a path that was never registered. CharacterOutLookController
 * components must then hide their default models, or parent a pooled skin onto the character's own
 * rig. CharacterOutLookControllerV2 must toggle head objects by id. The system is built once and
 * shared by every test, so the pool test counts skins that earlier tests may already have taken.
 */
using System.Linq;
using SF;
using UnityEngine;
using Undying;
using Undying.Service;
using Xunit;

namespace Tests
{
    public class OutlookTests
    {
        // The system is a persistent singleton: the first one loaded stays for every test.
        private static readonly CharacterOutlookSystem system;

        /// <summary>
        /// The prefabs are registered before the system object is activated. The "Missing" path is
        /// left out on purpose, so TryGetSkin for that name must fail.
        /// </summary>
        static OutlookTests()
        {
            PureSingleton<SAssetsManager>.Instance.Register("skins/cody_dinor", SkinPrefab());
            PureSingleton<SAssetsManager>.Instance.Register("skins/pool", SkinPrefab());
            var gameObject = Scene.Object("OutlookSystem", active: false);
            system = Scene.Add<CharacterOutlookSystem>(gameObject, ("skinInfos", new[]
            {
                new CharacterOutlookSystem.SkinInfo { skinName = "Cody_Dinor", skinPath = "skins/cody_dinor" },
                new CharacterOutlookSystem.SkinInfo { skinName = "Pool", skinPath = "skins/pool" },
                new CharacterOutlookSystem.SkinInfo { skinName = "Missing", skinPath = "skins/missing" },
            }));
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Builds a skin whose mesh bones are its own Hips and Tail, with Hips as the root. The
        /// Cody test expects Hips to be swapped for the character's Hips, while Tail, which the rig
        /// lacks, stays the skin's own.
        /// </summary>
        private static GameObject SkinPrefab()
        {
            var prefab = Scene.Object("DinorSkin");
            var mesh = Scene.Object("Mesh", prefab.transform).AddComponent<SkinnedMeshRenderer>();
            mesh.bones = new[] { Scene.Object("Hips", prefab.transform).transform, Scene.Object("Tail", prefab.transform).transform };
            mesh.rootBone = mesh.bones[0];
            return prefab;
        }

        private static Transform[] Children(Transform parent, string name)
        {
            // Looks only at direct children and matches names exactly.
            return Enumerable.Range(0, parent.childCount).Select(parent.GetChild).Where(c => c.name == name).ToArray();
        }

        [Fact]
        public void CodySwapsToAPooledSkinOnItsRig()
        {
            // Sets index 0 first so the later switch to 1 is a real change, whatever an earlier
            // test left behind.
            CharacterOutLookService.SetOutLookIndex(MemberType.Cody, 0);
            var cody = Scene.Object("Cody", active: false);
            var rig = new[] { Scene.Object("Hips", cody.transform).transform, Scene.Object("Spine", cody.transform).transform };
            var body = Scene.Object("Body", cody.transform);
            var bodySkin = body.AddComponent<SkinnedMeshRenderer>();
            bodySkin.bones = rig;
            bodySkin.rootBone = rig[0];
            var hat = Scene.Object("Hat", cody.transform);
            Scene.Add<CharacterOutLookController>(cody,
                ("memberType", MemberType.Cody), ("models", new[] { body, hat }));
            cody.SetActive(true);

            // Switching to 1 must hide every default model and add exactly one Cody_Dinor child.
            // That child's first bone and root bone must be the character's rig Hips, while its
            // second bone stays the skin's Tail.
            CharacterOutLookService.SetOutLookIndex(MemberType.Cody, 1);

            Assert.False(body.activeSelf);
            Assert.False(hat.activeSelf);
            var skin = Assert.Single(Children(cody.transform, "Cody_Dinor")).GetComponent<SkinnedMeshRenderer>();
            Assert.Same(rig[0], skin.bones[0]);
            Assert.Equal("Tail", skin.bones[1].name);
            Assert.Same(rig[0], skin.rootBone);

            // Anling's models start inactive, and activating the controller shows both. After the
            // controller is deactivated and A0 hidden, an index change must leave A0 hidden, so an
            // inactive controller does not react.
            var anling = Scene.Object("Anling", active: false);
            var models = new[] { Scene.Object("A0", anling.transform, false), Scene.Object("A1", anling.transform, false) };
            Scene.Add<CharacterOutLookController>(anling, ("memberType", MemberType.Anling), ("models", models));
            anling.SetActive(true);
            Assert.All(models, m => Assert.True(m.activeSelf));
            anling.SetActive(false);
            models[0].SetActive(false);
            CharacterOutLookService.SetOutLookIndex(MemberType.Anling, 1);
            Assert.False(models[0].activeSelf);

            // Toggling Cody off and on must not add a second skin.
            cody.SetActive(false);
            cody.SetActive(true);
            Assert.Single(Children(cody.transform, "Cody_Dinor"));
        }

        [Fact]
        public void SetModelActiveShowsOneModelAndNoRainCoat()
        {
            var gameObject = Scene.Object("Member", active: false);
            var models = new[] { Scene.Object("M0"), Scene.Object("M1"), Scene.Object("M2") };
            var rainCoat = Scene.Object("RainCoat");
            // With enableEvent off, the controller is driven only by direct SetModelActive calls.
            var controller = Scene.Add<CharacterOutLookController>(gameObject,
                ("enableEvent", false), ("models", models), ("rainCoatModels", new[] { rainCoat }));
            gameObject.SetActive(true);

            // Index 1 shows only M1. Index 3, past the last of the three models, hides all of
            // them. The rain coat stays hidden.
            controller.SetModelActive(1);
            Assert.Equal(new[] { false, true, false }, models.Select(m => m.activeSelf));
            Assert.False(rainCoat.activeSelf);

            controller.SetModelActive(3);
            Assert.All(models, m => Assert.False(m.activeSelf));
        }

        [Fact]
        public void HeadSetsFollowTheEnabledId()
        {
            var gameObject = Scene.Object("Head", active: false);
            var heads = new[] { Scene.Object("A", active: false), Scene.Object("B", active: false) };
            Scene.Add<CharacterOutLookControllerV2>(gameObject, ("headSets", new[]
            {
                new OutLookSet_Head { _outlookId = "A", headObject = heads[0] },
                new OutLookSet_Head { _outlookId = "B", headObject = heads[1] },
            }));

            // The head set chosen before activation is applied on activation, so B is shown.
            // Switching to A swaps the two, and the unknown id C hides both.
            CharacterOutLookService.EnableHeadSet("B");
            gameObject.SetActive(true);
            Assert.Equal(new[] { false, true }, heads.Select(h => h.activeSelf));

            CharacterOutLookService.EnableHeadSet("A");
            Assert.Equal(new[] { true, false }, heads.Select(h => h.activeSelf));

            CharacterOutLookService.EnableHeadSet("C");
            Assert.Equal(new[] { false, false }, heads.Select(h => h.activeSelf));
            gameObject.SetActive(false);
        }

        [Fact]
        public void SkinPoolGivesAndRefillsByFive()
        {
            // The system has two children; the second is an inactive template that starts with
            // five Pool copies.
            Assert.Same(system, CharacterOutlookSystem.Instance);
            Assert.Equal(2, system.transform.childCount);
            var template = system.transform.GetChild(1);
            Assert.False(template.gameObject.activeSelf);
            Assert.Equal(5, Children(template, "Pool").Length);

            // Six requests against five copies must give six distinct skins. The pool refills by
            // five, to ten children, and the skins handed out stay parented under the template.
            var given = Enumerable.Range(0, 6).Select(_ =>
            {
                Assert.True(system.TryGetSkin("Pool", out var skin));
                return skin;
            }).ToList();
            Assert.Equal(6, given.Distinct().Count());
            Assert.Equal(10, Children(template, "Pool").Length);
            Assert.All(given, skin => Assert.Same(template, skin.transform.parent));

            // "Missing" has an info entry but no registered asset, and "Unknown" has neither; both
            // must fail.
            Assert.False(system.TryGetSkin("Missing", out _));
            Assert.False(system.TryGetSkin("Unknown", out _));

            // A second system that activates must deactivate its own object and leave the first
            // one as Instance.
            var second = Scene.Object("SecondSystem", active: false);
            Scene.Add<CharacterOutlookSystem>(second, ("skinInfos", new CharacterOutlookSystem.SkinInfo[0]));
            second.SetActive(true);
            Assert.False(second.activeSelf);
            Assert.Same(system, CharacterOutlookSystem.Instance);
        }
    }
}
