/*
 * Plays a PlayableDirector timeline as an AnimationPlayer on the animated player. OnPlay can first
 * reparent the player under a temporary object, then walk an IMainPlayer to the anchor and turn it
 * to the anchor's forward. It then binds and plays the timeline, polling each frame until the
 * director's stopped event, cancellation or a cleared _playing ends the wait. Every exit goes
 * through OnAnimationInterruptOrFinish, which calls End and undoes the reparenting. Looping works
 * through a flag: while StartLoop's flag is set, OnLoopEndMark jumps back to the LoopStart signal
 * time, and StopLoop clears the flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Undying
{
    public class TimelineAnimationPlayerV2 : AnimationPlayer
    {
        /// <summary>
        /// Passed to MoveTo as the stop distance when walking to the anchor.
        /// </summary>
        [SerializeField]
        private float stopDistance = 0.5f;
        /// <summary>
        /// When set, the player's transform sits under a fresh GameObject for the whole of OnPlay.
        /// </summary>
        [SerializeField]
        private bool useTempParent = false;
        [SerializeField]
        private Transform anchor;

        public PlayableDirector Director => director;
        private PlayableDirector director;
        /// <summary>
        /// Last sampled director time, read by GetProgress; it is 0 at the start of OnPlay and the
        /// full duration once OnPlay ends.
        /// </summary>
        private double directorTime;
        private GameObject tempParent;
        private bool _looping;
        private bool _speedDirty;
        private float _speedCache;
        /// <summary>
        /// Label of the current wait phase in OnPlay; nothing in this class reads it.
        /// </summary>
        private string _state;
        /// <summary>
        /// True from director.Play until the stopped event or OnDisable; OnPlay's timeline loop
        /// runs while it holds.
        /// </summary>
        private bool _directorPlaying;

        private void Awake()
        {
            // Uses the director on the same GameObject; SetDirector ignores null, so director
            // stays null if there is none.
            SetDirector(GetComponent<PlayableDirector>());
        }

        /// <summary>
        /// Clearing both flags lets a pending OnPlay leave its timeline loop on the next check.
        /// </summary>
        private void OnDisable()
        {
            _state = string.Empty;
            if (_directorPlaying)
            {
                _directorPlaying = false;
                if (director != null)
                {
                    director.Stop();
                }
            }

            if (_playing)
            {
                _playing = false;
            }
        }

        protected override async UniTask OnPlay(CancellationToken token)
        {
            // Reparent first so the walk and the timeline both act under the temp parent; every
            // return below undoes it.
            TrySetTempParent();

            // Move to anchor
            directorTime = 0;
            if (anchor != null)
            {
                // Only an IMainPlayer is moved; any other player starts the timeline where it
                // stands.
                if (AnimatedPlayer is IMainPlayer mainPlayer)
                {
                    var anchorPos = anchor.position;
                    var forward = anchor.forward;
                    _state = "Wait Move To";
                    await mainPlayer.MoveTo(anchorPos, 3f, stopDistance, token);

                    if (token.IsCancellationRequested || !_playing)
                    {
                        OnAnimationInterruptOrFinish();
                        return;
                    }
                    // Waits about 0.1 seconds of summed deltaTime before rotating, leaving early
                    // on cancellation; each pass yields twice.
                    var timer = 0f;
                    _state = "Wait Rotate";
                    while (timer < 0.1f)
                    {
                        if (token.IsCancellationRequested || !_playing)
                        {
                            break;
                        }
                        timer += Time.deltaTime;
                        await Task.Yield();
                        await Task.Yield();
                    }

                    if (token.IsCancellationRequested || !_playing)
                    {
                        OnAnimationInterruptOrFinish();
                        return;
                    }
                    // Turns to the anchor's forward, captured before the walk.
                    await mainPlayer.RotateAlignAsync(forward, token);
                }
            }

            // Play Animation
            if (token.IsCancellationRequested)
            {
                OnAnimationInterruptOrFinish();
                return;
            }

            // With no director the call still ends through the usual exit path.
            if (director == null)
            {
                OnAnimationInterruptOrFinish();
                return;
            }

            var timelineAsset = director.playableAsset as TimelineAsset;
            TimelineBindService.Bind(director, timelineAsset);
            // Rebuilt after Bind so the graph that plays reflects what Bind set.
            director.RebuildGraph();
            // Subscribed before Play so the stop is caught; the handler clears _directorPlaying,
            // and the handler is removed after the loop.
            director.stopped += OnDirectorStopped;
            director.time = 0;
            director.Play();
            _directorPlaying = true;

            // Applies a speed requested before playback, e.g. SetSpeed(2) before the timeline
            // starts runs it at double speed.
            if (_speedDirty)
            {
                director.playableGraph.GetRootPlayable(0).SetSpeed(_speedCache);
                _speedDirty = false;
            }

            _state = "Wait Timeline";
            while (_directorPlaying)
            {
                // On cancellation or a cleared _playing, the director is stopped here rather than
                // waiting for it to end.
                if (token.IsCancellationRequested || !_playing)
                {
                    if (director != null)
                    {
                        director.Stop();
                    }
                    break;
                }

                directorTime = director.time;
                await Task.Yield();
            }

            if (director != null)
            {
                // Progress reads 1 after leaving, whether the timeline finished or was
                // interrupted.
                directorTime = director.duration;
            }

            if (director != null)
            {
                director.stopped -= OnDirectorStopped;
            }

            OnAnimationInterruptOrFinish();
        }

        protected override void OnStop()
        {
            if (director != null)
            {
                director.Stop();
            }
        }

        /// <summary>
        /// Shared exit path of OnPlay: the base End, then undoing the temp parent.
        /// </summary>
        private void OnAnimationInterruptOrFinish()
        {
            End();
            TryRemoveTempParent();
        }

        private void TrySetTempParent()
        {
            if (useTempParent)
            {
                tempParent = new GameObject("TempParent");
                var t = AnimatedPlayer.GetTransform();
                // Placing the parent at the player's position leaves the player at a zero local
                // offset after SetParent.
                tempParent.transform.position = t.position;
                t.SetParent(tempParent.transform);
            }
        }

        private void TryRemoveTempParent()
        {
            if (useTempParent)
            {
                if (AnimatedPlayer != null)
                {
                    AnimatedPlayer.GetTransform().SetParent(null);
                }
                // The player was unparented first, so destroying the temp parent does not take the
                // player with it.
                Destroy(tempParent);
            }
        }

        protected override void OnPause()
        {
            // Without a valid graph there is nothing to pause; otherwise speed 0 freezes the root
            // playable.
            if (!director.playableGraph.IsValid())
            {
                return;
            }

            director.playableGraph.GetRootPlayable(0).SetSpeed(0);
        }

        protected override void OnResume()
        {
            if (!director.playableGraph.IsValid())
            {
                return;
            }

            // Resuming sets speed 1 regardless of any value given to SetSpeed.
            director.playableGraph.GetRootPlayable(0).SetSpeed(1);
        }

        public override void SetAnchor(Transform anchor)
        {
            this.anchor = anchor;
        }

        /// <summary>
        /// directorTime over duration, e.g. 1.5 of a 3-second timeline gives 0.5.
        /// </summary>
        public override float GetProgress()
        {
            return (float)(directorTime / director.duration);
        }

        public void SetDirector(PlayableDirector otherDirector)
        {
            if (otherDirector == null)
            {
                return;
            }
            this.director = otherDirector;
        }

        private void OnDirectorStopped(PlayableDirector stoppedDirector)
        {
            _directorPlaying = false;
        }

        public void StartLoop()
        {
            _looping = true;
        }

        /// <summary>
        /// Clears the loop flag so OnLoopEndMark stops rewinding, optionally jumps to the LoopEnd
        /// time, then yields until the director is no longer playing.
        /// </summary>
        public async UniTask StopLoop(bool jumpToLoopEnd = true)
        {
            _looping = false;
            if (jumpToLoopEnd)
            {
                director.time = GetLoopEndTime();
            }
            while (director.state == PlayState.Playing)
            {
                await Task.Yield();
            }
        }

        public void OnLoopStartMark()
        {
        }

        public void OnLoopEndMark()
        {
            // While looping, reaching the end mark rewinds to the LoopStart time, or to 0 if there
            // is none.
            if (_looping)
            {
                director.time = GetLoopStartTime();
            }
        }

        public void Play()
        {
            Play(default, null);
        }

        /// <summary>
        /// Searches the first SignalTrack and then the marker track for a SignalEmitter whose asset
        /// is named LoopStart, returning its time or 0.
        /// </summary>
        private float GetLoopStartTime()
        {
            var list = new List<IMarker>();
            if (director.playableAsset is TimelineAsset timelineAsset)
            {
                var signalTrack =
                    timelineAsset.GetOutputTracks().OfType<SignalTrack>().FirstOrDefault();
                if (signalTrack != null)
                {
                    list.AddRange(signalTrack.GetMarkers().ToArray());
                }
            }

            var markerTrack = (director.playableAsset as TimelineAsset)?.markerTrack;
            if (markerTrack != null)
            {
                list.AddRange(markerTrack.GetMarkers().ToArray());
            }

            foreach (var marker in list)
            {
                if (marker is SignalEmitter signalEmitter)
                {
                    if (signalEmitter.asset.name == "LoopStart")
                    {
                        return (float)signalEmitter.time;
                    }
                }
            }

            return 0;
        }
        
        /// <summary>
        /// Only the first SignalTrack is searched; returns 0 when there is no director, signal
        /// track or LoopEnd emitter.
        /// </summary>
        private float GetLoopEndTime()
        {
            if (director == null)
            {
                return 0;
            }
            var timelineAsset = director.playableAsset as TimelineAsset;
            var signalTrack = timelineAsset?.GetOutputTracks().OfType<SignalTrack>().FirstOrDefault();
            if (signalTrack == null)
            {
                return 0;
            }

            foreach (var marker in signalTrack.GetMarkers())
            {
                if (marker is SignalEmitter signalEmitter)
                {
                    if (signalEmitter.asset.name == "LoopEnd")
                    {
                        return (float)signalEmitter.time;
                    }
                }
            }

            return 0;
        }

        public void SetSpeed(float value)
        {
            if (director == null)
            {
                Debug.LogError("director is null");
                return;
            }
            // Not playing yet, so the value is kept for OnPlay to apply right after Play.
            if (director.state != PlayState.Playing)
            {
                _speedDirty = true;
                _speedCache = value;
                return;
            }
            director.playableGraph.GetRootPlayable(0).SetSpeed(value);
        }
    }
}
