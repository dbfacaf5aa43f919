// Stand-in for the engine's Playables and Timeline API (UnityEngine.Playables, UnityEngine.Timeline):
// directors that the frame loop advances, tracks with markers, and signals handed to their receivers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused,
        Playing
    }

    public class PlayableAsset : ScriptableObject
    {
        public virtual double duration => 0;
    }

    public class Playable
    {
        internal double speed = 1;

        public void SetSpeed(double value)
        {
            speed = value;
        }
    }

    public class PlayableGraph
    {
        internal Playable root;

        public bool IsValid()
        {
            return root != null;
        }

        public Playable GetRootPlayable(int index)
        {
            return root;
        }
    }

    public class PlayableDirector : Component
    {
        private static readonly List<PlayableDirector> playing = new List<PlayableDirector>();
        private readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();

        public event Action<PlayableDirector> stopped;

        public PlayableAsset playableAsset { get; set; }

        /// <summary>
        /// Setting it jumps there; signals on the way are not emitted.
        /// </summary>
        public double time { get; set; }

        public double duration => playableAsset.duration;

        public PlayState state { get; private set; }

        public PlayableGraph playableGraph { get; } = new PlayableGraph();

        public void RebuildGraph()
        {
            playableGraph.root = new Playable();
        }

        public void Play()
        {
            if (!playableGraph.IsValid())
            {
                RebuildGraph();
            }
            state = PlayState.Playing;
            if (!playing.Contains(this))
            {
                playing.Add(this);
            }
        }

        public void Stop()
        {
            if (state != PlayState.Playing)
            {
                return;
            }
            state = PlayState.Paused;
            playableGraph.root = null;
            playing.Remove(this);
            stopped?.Invoke(this);
        }

        public void SetGenericBinding(Object key, Object value)
        {
            bindings[key] = value;
        }

        public Object GetGenericBinding(Object key)
        {
            return bindings.TryGetValue(key, out var value) ? value : null;
        }

        internal static void AdvancePlaying(float deltaTime)
        {
            foreach (var director in playing.ToArray())
            {
                director.Advance(deltaTime);
            }
        }

        /// <summary>
        /// Moves time on by deltaTime at the root playable's speed, hands each signal passed on a
        /// track bound to a SignalReceiver to it until a reaction moves the time, and stops at the end.
        /// </summary>
        private void Advance(float deltaTime)
        {
            var from = time;
            var to = time = from + deltaTime * playableGraph.root.speed;
            var signals = (playableAsset as TimelineAsset).GetOutputTracks()
                .SelectMany(track => track.GetMarkers().OfType<SignalEmitter>()
                    .Select(emitter => (emitter, receiver: GetGenericBinding(track) as SignalReceiver)))
                .Where(s => s.receiver != null && s.emitter.time >= from && s.emitter.time < to)
                .OrderBy(s => s.emitter.time)
                .ToList();
            foreach (var (emitter, receiver) in signals)
            {
                receiver.Notify(emitter.asset);
                if (time != to || state != PlayState.Playing)
                {
                    break;
                }
            }
            if (time >= duration)
            {
                time = duration;
                Stop();
            }
        }
    }
}

namespace UnityEngine.Timeline
{
    using UnityEngine.Playables;

    public interface IMarker
    {
        double time { get; }
    }

    public abstract class Marker : ScriptableObject, IMarker
    {
        public double time { get; set; }
    }

    public class SignalAsset : ScriptableObject
    {
    }

    public class SignalEmitter : Marker
    {
        public SignalAsset asset { get; set; }
    }

    public class TrackAsset : PlayableAsset
    {
        private readonly List<IMarker> markers = new List<IMarker>();

        public IEnumerable<IMarker> GetMarkers()
        {
            return markers;
        }

        public T CreateMarker<T>(double time) where T : Marker, new()
        {
            var marker = new T { time = time };
            markers.Add(marker);
            return marker;
        }
    }

    public class MarkerTrack : TrackAsset
    {
    }

    public class SignalTrack : MarkerTrack
    {
    }

    public class TimelineAsset : PlayableAsset
    {
        private readonly List<TrackAsset> outputTracks = new List<TrackAsset>();

        public double fixedDuration { get; set; }

        public override double duration => fixedDuration;

        public MarkerTrack markerTrack { get; set; }

        public IEnumerable<TrackAsset> GetOutputTracks()
        {
            return outputTracks;
        }

        public T CreateTrack<T>() where T : TrackAsset, new()
        {
            var track = new T();
            outputTracks.Add(track);
            return track;
        }
    }

    /// <summary>
    /// Runs the reaction set for a signal's asset; in the engine the inspector sets them.
    /// </summary>
    public class SignalReceiver : MonoBehaviour
    {
        private readonly Dictionary<SignalAsset, Action> reactions = new Dictionary<SignalAsset, Action>();

        public void AddReaction(SignalAsset asset, Action reaction)
        {
            reactions[asset] = reaction;
        }

        internal void Notify(SignalAsset asset)
        {
            if (reactions.TryGetValue(asset, out var reaction))
            {
                reaction();
            }
        }
    }
}
