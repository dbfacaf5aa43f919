namespace Undying
{
    using UnityEngine;
    using UnityEngine.Timeline;
    using UnityAtomsCustom;

    /// <summary>
    /// Binding configuration for the timeline track this marker sits on.
    /// </summary>
    public class TrackBindMarker : Marker
    {
        /// <summary>
        /// Chooses which kind of track this marker configures a binding for.
        /// </summary>
        public TrackType trackType;
        /// <summary>
        /// Tag used to find the object the track is bound to.
        /// </summary>
        public StringConstant ObjectTag;
        [Header("重定向组件相对于Tag物体的位置")]
        public Hierarchy hierarchy;

        public enum TrackType
        {
            Animation,
            TransformTween,
            /// <summary>
            /// 所有类型为Audio的对白
            /// </summary>
            Dialogue,
            TempEquipment,
            Signal
        }

        public enum Hierarchy
        {
            Self,
            Parent,
            Child
        }
    }
}
