using System;
using System.Linq;
using System.Threading;
using Host;
using SF;
using UnityAtomsCustom;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Undying;
using Undying.GameCharacter.Player;
using Undying.Service;

namespace Example
{
    /// <summary>
    /// Plays the engine's part: builds one small scene, sets its serialized fields, activates it
    /// and runs frames while it makes the calls that game code makes.
    /// </summary>
    public static class Program
    {
        private static GameObject Object(string name, Transform parent = null, bool active = true)
        {
            var gameObject = new GameObject(name);
            gameObject.SetActive(active);
            gameObject.transform.SetParent(parent);
            return gameObject;
        }

        private static string Shown(params GameObject[] objects)
        {
            return string.Join(", ", objects.Select(o => o.name + (o.activeSelf ? " shown" : " hidden")));
        }

        public static void Main()
        {
            var loop = new FrameLoop();

            // The skin asset, and the outlook system that pools it.
            var skinAsset = Object("DinorSkin");
            var skinMesh = Object("DinorMesh", skinAsset.transform).AddComponent<SkinnedMeshRenderer>();
            skinMesh.bones = new[] { Object("Hips", skinAsset.transform).transform };
            PureSingleton<SAssetsManager>.Instance.Register("Skins/Cody_Dinor", skinAsset);
            var system = Object("CharacterOutlookSystem", active: false);
            Inspector.Set(system.AddComponent<CharacterOutlookSystem>(), "skinInfos", new[]
            {
                new CharacterOutlookSystem.SkinInfo { skinName = "Cody_Dinor", skinPath = "Skins/Cody_Dinor" },
            });
            system.SetActive(true);

            // Cody: a rig, two models and the outlook controllers.
            var cody = Object("Cody", active: false);
            var hips = Object("Hips", cody.transform).transform;
            var body = Object("Body", cody.transform);
            var bodySkin = body.AddComponent<SkinnedMeshRenderer>();
            bodySkin.bones = new[] { hips };
            bodySkin.rootBone = hips;
            var backpack = Object("Backpack", cody.transform);
            var outLook = cody.AddComponent<CharacterOutLookController>();
            Inspector.Set(outLook, "memberType", MemberType.Cody);
            Inspector.Set(outLook, "models", new[] { body, backpack });
            var heads = new[] { Object("HeadCap", cody.transform), Object("HeadHelmet", cody.transform) };
            Inspector.Set(cody.AddComponent<CharacterOutLookControllerV2>(), "headSets", new[]
            {
                new OutLookSet_Head { _outlookId = "Cap", headObject = heads[0] },
                new OutLookSet_Head { _outlookId = "Helmet", headObject = heads[1] },
            });
            var animator = cody.AddComponent<Animator>();
            var character = cody.AddComponent<MainPlayer>();
            Inspector.Set(cody.AddComponent<AtomicTags>(), "tags", new[] { "Cody" });
            cody.SetActive(true);

            CharacterOutLookService.SetOutLookIndex(MemberType.Cody, 1);
            var skin = Enumerable.Range(0, cody.transform.childCount).Select(cody.transform.GetChild)
                .Last(child => child.name == "Cody_Dinor").GetComponent<SkinnedMeshRenderer>();
            Console.WriteLine($"Outlook 1: {Shown(body, backpack)}; skin {skin.name} under {skin.transform.parent.name}, " +
                              $"bones of {skin.bones[0].parent.name}, root bone of {skin.rootBone.parent.name}");
            CharacterOutLookService.EnableHeadSet("Helmet");
            Console.WriteLine($"Head set Helmet: {Shown(heads)}");

            // A timeline with a looped section, its tracks bound through TrackBindMarkers.
            var timeline = new TimelineAsset { fixedDuration = 3 };
            var animation = timeline.CreateTrack<TrackAsset>();
            animation.CreateMarker<TrackBindMarker>(0).ObjectTag = new StringConstant { Value = "Cody" };
            var signals = timeline.CreateTrack<SignalTrack>();
            var loopStart = new SignalAsset { name = "LoopStart" };
            var loopEnd = new SignalAsset { name = "LoopEnd" };
            signals.CreateMarker<SignalEmitter>(1).asset = loopStart;
            signals.CreateMarker<SignalEmitter>(2).asset = loopEnd;
            var signalBinding = signals.CreateMarker<TrackBindMarker>(0);
            signalBinding.trackType = TrackBindMarker.TrackType.Signal;
            signalBinding.ObjectTag = new StringConstant { Value = "Stage" };

            var anchor = Object("Anchor").transform;
            anchor.position = new Vector3(4, 0, 0);
            anchor.forward = new Vector3(1, 0, 0);
            var stage = Object("Stage", active: false);
            stage.AddComponent<PlayableDirector>().playableAsset = timeline;
            var player = stage.AddComponent<TimelineAnimationPlayerV2>();
            Inspector.Set(player, "anchor", anchor);
            var receiver = stage.AddComponent<SignalReceiver>();
            var loops = 0;
            receiver.AddReaction(loopStart, player.OnLoopStartMark);
            receiver.AddReaction(loopEnd, () =>
            {
                loops++;
                player.OnLoopEndMark();
            });
            Inspector.Set(stage.AddComponent<AtomicTags>(), "tags", new[] { "Stage" });
            stage.SetActive(true);

            player.StartLoop();
            var play = player.Play(CancellationToken.None, character).GetAwaiter();
            loop.RunUntil(() => player.Director.state == PlayState.Playing);
            Console.WriteLine($"Timeline starts: Cody at {cody.transform.position} facing {cody.transform.forward}, " +
                              $"animation bound to {(player.Director.GetGenericBinding(animation) == animator ? "Cody's Animator" : "nothing")}");
            loop.RunUntil(() => loops == 2);
            Console.WriteLine($"Looped twice: director time {player.Director.time:0.00}, progress {player.GetProgress():0.00}");
            var stop = player.StopLoop().GetAwaiter();
            Console.WriteLine($"StopLoop: director time {player.Director.time:0.00}");
            loop.RunUntil(() => stop.IsCompleted && play.IsCompleted);
            Console.WriteLine($"Timeline ended: director time {player.Director.time:0.00}, state {player.Director.state}, " +
                              $"playing {player.Playing}, progress {player.GetProgress():0.00}");
        }
    }
}
