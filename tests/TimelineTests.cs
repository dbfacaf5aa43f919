/*
 * Tests TimelineAnimationPlayerV2, TimelineBindService and MainCharacterAnimationPlayers,
 * advancing the engine one frame at a time through a FrameLoop. Helpers build timelines whose
 * tracks carry a TrackBindMarker at time 0, which names a track type, an AtomicTags tag and a
 * hierarchy. Players are built inactive with a PlayableDirector, so their fields are set before
 * activation. The tests cover Play moving a MainPlayer to an anchor before the director starts,
 * cancelling that move, pause, resume and speed, loop signals, tag-based binding, and reporting
 * which player is busy.
 */
using System.Threading;
using Host;
using UnityAtomsCustom;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Undying;
using Undying.GameCharacter.Player;
using Xunit;
using Hierarchy = Undying.TrackBindMarker.Hierarchy;
using TrackType = Undying.TrackBindMarker.TrackType;

namespace Tests
{
    public class TimelineTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own loop.
        /// </summary>
        private readonly FrameLoop loop = new FrameLoop();

        private static TrackAsset Track(TimelineAsset timeline, TrackType type, string tag,
            Hierarchy hierarchy = Hierarchy.Self)
        {
            // With the default Hierarchy.Self, the object carrying the tag is used itself rather
            // than its parent or child.
            return Mark(timeline.CreateTrack<TrackAsset>(), type, tag, hierarchy);
        }

        private static TrackAsset Mark(TrackAsset track, TrackType type, string tag, Hierarchy hierarchy = Hierarchy.Self)
        {
            // The marker sits at time 0 on the track, so binding sees it before any clip would
            // play.
            var marker = track.CreateMarker<TrackBindMarker>(0);
            marker.trackType = type;
            marker.ObjectTag = new StringConstant { Value = tag };
            marker.hierarchy = hierarchy;
            return track;
        }

        private static TimelineAnimationPlayerV2 Player(TimelineAsset timeline, Transform anchor = null,
            bool useTempParent = false)
        {
            var gameObject = Scene.Object("Player", active: false);
            gameObject.AddComponent<PlayableDirector>().playableAsset = timeline;
            var player = Scene.Add<TimelineAnimationPlayerV2>(gameObject,
                ("anchor", anchor), ("useTempParent", useTempParent));
            gameObject.SetActive(true);
            return player;
        }

        private static MainPlayer Character()
        {
            return Scene.Object("Character").AddComponent<MainPlayer>();
        }

        private static Transform Anchor()
        {
            // The anchor is 5 units along x and faces +x, while a fresh character starts at the
            // origin, so the walk runs along x.
            var anchor = Scene.Object("Anchor").transform;
            anchor.position = new Vector3(5, 0, 0);
            anchor.forward = new Vector3(1, 0, 0);
            return anchor;
        }

        [Fact]
        public void PlayWalksTurnsBindsAndPlaysToTheEnd()
        {
            var timeline = new TimelineAsset { fixedDuration = 1 };
            var actor = Scene.Object("Actor", active: false);
            var animator = actor.AddComponent<Animator>();
            Scene.Add<AtomicTags>(actor, ("tags", new[] { "play-actor" }));
            actor.SetActive(true);
            var track = Track(timeline, TrackType.Animation, "play-actor");
            var anchor = Anchor();
            var player = Player(timeline, anchor, useTempParent: true);
            var character = Character();

            // Playing must be true at once, and with useTempParent the character is already under
            // a TempParent object before the first frame.
            var play = player.Play(default, character).GetAwaiter();
            Assert.True(player.Playing);
            Assert.Equal("TempParent", character.transform.parent.name);
            // Once the director plays, the character must be within 0.5 of the anchor, face +x,
            // and still be under TempParent. The animation track must be bound to the actor's
            // Animator, found by its tag.
            loop.RunUntil(() => player.Director.state == PlayState.Playing);
            Assert.InRange(Vector3.Distance(character.transform.position, anchor.position), 0, 0.5f);
            Assert.Equal(1f, character.transform.forward.x);
            Assert.Same(animator, player.Director.GetGenericBinding(track));
            Assert.Equal("TempParent", character.transform.parent.name);

            // At the end the director pauses at time 1, the fixed duration; progress reads 1 and
            // the character's parent is cleared.
            loop.RunUntil(() => play.IsCompleted);
            play.GetResult();
            Assert.False(player.Playing);
            Assert.Equal(PlayState.Paused, player.Director.state);
            Assert.Equal(1, player.Director.time);
            Assert.Equal(1f, player.GetProgress());
            Assert.Null(character.transform.parent);
        }

        [Fact]
        public void CancelDuringTheWalkNeverStartsTheTimeline()
        {
            var player = Player(new TimelineAsset { fixedDuration = 1 }, Anchor());
            var character = Character();
            var cancel = new CancellationTokenSource();

            var play = player.Play(cancel.Token, character).GetAwaiter();
            // Cancelling once x passes 1 must stop the walk with x still between 1 and 2. The
            // director's graph is never built and its time stays 0.
            loop.RunUntil(() => character.transform.position.x > 1);
            cancel.Cancel();
            loop.RunUntil(() => play.IsCompleted);

            Assert.False(player.Playing);
            Assert.InRange(character.transform.position.x, 1, 2);
            Assert.False(player.Director.playableGraph.IsValid());
            Assert.Equal(0, player.Director.time);
        }

        [Fact]
        public void PauseHoldsTimeAndSpeedSetBeforePlayApplies()
        {
            var player = Player(new TimelineAsset { fixedDuration = 2 });
            // Speed 2 and a Pause before Play: the first frame still advances 2 × deltaTime, so
            // the earlier Pause does not stop it.
            player.SetSpeed(2);
            player.Pause();
            player.Play();
            loop.Frame();
            Assert.Equal(2 * Time.deltaTime, player.Director.time);

            // Pause freezes time at 2 × deltaTime. The frame after Resume reaches 3 × deltaTime,
            // one deltaTime further.
            player.Pause();
            loop.Frame();
            Assert.Equal(2 * Time.deltaTime, player.Director.time);

            player.Resume();
            loop.Frame();
            Assert.Equal(3 * Time.deltaTime, player.Director.time);
            // After Stop and one frame, Playing is false and the director reports Paused.
            player.Stop();
            loop.Frame();
            Assert.False(player.Playing);
            Assert.Equal(PlayState.Paused, player.Director.state);
        }

        [Fact]
        public void LoopRepeatsUntilStopLoop()
        {
            // With a duration of 3, LoopStart fires at 1 and LoopEnd at 2. The signal track is
            // marked so binding finds the receiver by its tag.
            var timeline = new TimelineAsset { fixedDuration = 3 };
            var signals = timeline.CreateTrack<SignalTrack>();
            var loopStart = new SignalAsset { name = "LoopStart" };
            var loopEnd = new SignalAsset { name = "LoopEnd" };
            signals.CreateMarker<SignalEmitter>(1).asset = loopStart;
            signals.CreateMarker<SignalEmitter>(2).asset = loopEnd;
            Mark(signals, TrackType.Signal, "loop-receiver");
            var player = Player(timeline);
            var receiverObject = Scene.Object("Receiver", active: false);
            var receiver = receiverObject.AddComponent<SignalReceiver>();
            // Each signal is routed to the player's own loop handler.
            receiver.AddReaction(loopStart, player.OnLoopStartMark);
            receiver.AddReaction(loopEnd, player.OnLoopEndMark);
            Scene.Add<AtomicTags>(receiverObject, ("tags", new[] { "loop-receiver" }));
            receiverObject.SetActive(true);
            var director = player.Director;

            // Both passes use the same player, so the second pass also checks that a finished loop
            // can be started again.
            foreach (var jumpToLoopEnd in new[] { false, true })
            {
                player.StartLoop();
                player.Play();
                // For 200 frames, time never leaves 0 to 2, because LoopEnd sends it back before
                // it can reach 3.
                for (var frame = 0; frame < 200; frame++)
                {
                    loop.Frame();
                    Assert.InRange(director.time, 0, 2);
                }
                var before = director.time;
                // StopLoop(true) jumps to 2 at once, while false leaves the time unchanged. Either
                // way play then runs to 3 and pauses.
                var stop = player.StopLoop(jumpToLoopEnd).GetAwaiter();
                Assert.Equal(jumpToLoopEnd ? 2 : before, director.time);
                loop.RunUntil(() => stop.IsCompleted);
                Assert.Equal(PlayState.Paused, director.state);
                Assert.Equal(3, director.time);
                // Waits for Playing to clear so the next pass starts from a stopped player.
                loop.RunUntil(() => !player.Playing);
            }
        }

        [Fact]
        public void BindFindsEachTrackObjectByTag()
        {
            // The tagged object sits between Rig (Animator) and Child (Animator), so Parent and
            // Child lookups each have a distinct answer.
            var rig = Scene.Object("Rig");
            var rigAnimator = rig.AddComponent<Animator>();
            var tagged = Scene.Object("Tagged", rig.transform, false);
            var character = tagged.AddComponent<MainPlayer>();
            var receiver = tagged.AddComponent<SignalReceiver>();
            Scene.Add<AtomicTags>(tagged, ("tags", new[] { "bind-tagged" }));
            tagged.SetActive(true);
            var child = Scene.Object("Child", tagged.transform);
            var childAnimator = child.AddComponent<Animator>();
            var timeline = new TimelineAsset();
            var director = Scene.Object("Director").AddComponent<PlayableDirector>();
            var unknown = Track(timeline, TrackType.Animation, "bind-nobody");
            var unmarked = timeline.CreateTrack<TrackAsset>();
            // Preset bindings: the track whose tag matches nothing must be cleared to null, and
            // the track with no marker must keep its binding.
            director.SetGenericBinding(unknown, rigAnimator);
            director.SetGenericBinding(unmarked, rigAnimator);
            // Each marked track must resolve by type and hierarchy. Animation with Parent gives
            // the rig's Animator, and with Child the child's Animator. TransformTween gives the
            // tagged Transform, and Dialogue with Child the child's Transform. TempEquipment gives
            // the MainPlayer, and Signal the SignalReceiver.
            var expected = new (TrackAsset, Object)[]
            {
                (Track(timeline, TrackType.Animation, "bind-tagged", Hierarchy.Parent), rigAnimator),
                (Track(timeline, TrackType.Animation, "bind-tagged", Hierarchy.Child), childAnimator),
                (Track(timeline, TrackType.TransformTween, "bind-tagged"), tagged.transform),
                (Track(timeline, TrackType.Dialogue, "bind-tagged", Hierarchy.Child), child.transform),
                (Track(timeline, TrackType.TempEquipment, "bind-tagged"), character),
                (Track(timeline, TrackType.Signal, "bind-tagged"), receiver),
                (unknown, null),
                (unmarked, rigAnimator),
            };

            TimelineBindService.Bind(director, timeline);

            // Bind must also assign the timeline as the director's playable asset.
            Assert.Same(timeline, director.playableAsset);
            foreach (var (track, bound) in expected)
            {
                Assert.Same(bound, director.GetGenericBinding(track));
            }
        }

        [Fact]
        public void MainCharacterPlayersReportPlaying()
        {
            var players = new MainCharacterAnimationPlayers();
            // With neither player field set, no player counts as playing.
            Assert.False(players.AnyAnimationPlayerIsPlaying());
            var anling = Player(new TimelineAsset { fixedDuration = 1 });
            var cody = Player(new TimelineAsset { fixedDuration = 1 });
            Inspector.Set(players, "anlingAnimationPlayer", anling);
            Inspector.Set(players, "codyAnimationPlayer", cody);
            Assert.Same(anling, players.GetAnimationPlayer(MemberType.Anling));
            Assert.Same(cody, players.GetAnimationPlayer(MemberType.Cody));

            // Cody playing makes the check true, and once its one-second timeline ends the check
            // turns false again.
            cody.Play();
            Assert.True(players.AnyAnimationPlayerIsPlaying());
            loop.RunUntil(() => !cody.Playing);
            Assert.False(players.AnyAnimationPlayerIsPlaying());
        }
    }
}
