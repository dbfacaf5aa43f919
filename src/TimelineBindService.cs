/*
 * Assigns a timeline to a PlayableDirector and binds each output track to a scene object described
 * by the track's TrackBindMarker. For a track with markers, the first marker's track type chooses
 * the component type to look for, its tag finds the object through AtomicTags, and its hierarchy
 * setting chooses whether to search the object itself, its parents or its children. Tracks without
 * markers keep whatever binding the director already holds.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using System;
using System.Linq;
using UnityAtomsCustom;
using UnityEngine.Timeline;
using Object = UnityEngine.Object;
using UnityEngine.Playables;
    

public static class TimelineBindService
{
    public static void Bind(PlayableDirector director, TimelineAsset timeline)
    {
        director.playableAsset = timeline;

        foreach (var output in timeline.GetOutputTracks())
        {
            var bindMarkerQuery = output.GetMarkers().OfType<Undying.TrackBindMarker>();
            // An existing array is reused; otherwise the query is materialised once so it is not
            // enumerated twice.
            var bindMarkers = bindMarkerQuery as Undying.TrackBindMarker[] ?? bindMarkerQuery.ToArray();
            if(bindMarkers.Any()) 
            {
                // Only the first bind marker on a track is used.
                var bindObject = GetBindObjectByBindMarker(bindMarkers.First());
                director.SetGenericBinding(output, bindObject);
            }
        }
    }

    private static Object GetBindObjectByBindMarker(Undying.TrackBindMarker marker) {
        switch (marker.trackType) {
            case Undying.TrackBindMarker.TrackType.Animation :
                return FindComponentByTag<Animator>(marker);
            case Undying.TrackBindMarker.TrackType.TransformTween:
                return FindComponentByTag<Transform>(marker);
            case Undying.TrackBindMarker.TrackType.Dialogue:
                return FindComponentByTag<Transform>(marker);
            case Undying.TrackBindMarker.TrackType.TempEquipment:
                // The interface result is cast to Object for binding; a result that is not a
                // UnityEngine.Object becomes null.
                return FindComponentByTag<Undying.GameCharacter.Player.IPlayer>(marker) as Object;
            case Undying.TrackBindMarker.TrackType.Signal:
                return FindComponentByTag<SignalReceiver>(marker);
            // Unlisted track types bind the track to null.
            default: 
                return null;
        }
    }
    

    private static T FindComponentByTag<T>(Undying.TrackBindMarker marker) {
        var obj = AtomicTags.FindByTag(marker.ObjectTag.Value);
        // A missing tag is logged and yields null, so the track is bound to nothing.
        if (obj == null) {
            Debug.Log("未能找到Tag为[" + marker.ObjectTag.Value + "]的物体");
            return default(T);
        }
        switch(marker.hierarchy) {
            case Undying.TrackBindMarker.Hierarchy.Self:
                return obj.GetComponent<T>();
            case Undying.TrackBindMarker.Hierarchy.Parent:
                // Unity's GetComponentInParent checks the object itself before its ancestors.
                return obj.transform.GetComponentInParent<T>();
            case Undying.TrackBindMarker.Hierarchy.Child:
                return GetComponentInRealChildren<T>(obj);
            default:
                return default(T);
        }
    }

    /// <summary>
    /// Searches each direct child's subtree in order and returns the first match, skipping the
    /// object itself, which GetComponentInChildren on obj would check first. By default, inactive
    /// children are skipped.
    /// </summary>
    private static T GetComponentInRealChildren<T>(GameObject obj) {
        T comp = default(T);
        var childCount = obj.transform.childCount;

        for(var i = 0; i < childCount; i++) {
            var child = obj.transform.GetChild(i);
            if(child.gameObject != obj) {
                comp = child.GetComponentInChildren<T>();
                if(comp != null) {
                    break;
                }
            }
        }
        return comp;
    }
}
