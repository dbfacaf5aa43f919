namespace Undying.Service
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Holds each member's outlook index and the current head set, and tells their listeners of
    /// changes.
    /// </summary>
    public static class CharacterOutLookService
    {
        private static readonly Dictionary<MemberType, int> outLookIndexes = new Dictionary<MemberType, int>();
        private static readonly Dictionary<MemberType, Action<int>> outLookEvents =
            new Dictionary<MemberType, Action<int>>();

        private static string headSetId;
        private static Action<string> headSetEvent;

        public static int GetOutLookIndex(MemberType memberType)
        {
            return outLookIndexes.TryGetValue(memberType, out var index) ? index : 0;
        }

        public static void SetOutLookIndex(MemberType memberType, int index)
        {
            outLookIndexes[memberType] = index;
            if (outLookEvents.TryGetValue(memberType, out var listeners))
            {
                listeners?.Invoke(index);
            }
        }

        public static void RegistEvent(MemberType memberType, Action<int> listener)
        {
            outLookEvents.TryGetValue(memberType, out var listeners);
            outLookEvents[memberType] = listeners + listener;
        }

        public static void UnRegistEvent(MemberType memberType, Action<int> listener)
        {
            if (outLookEvents.TryGetValue(memberType, out var listeners))
            {
                outLookEvents[memberType] = listeners - listener;
            }
        }

        public static bool CheckHeadSetEnable(string id)
        {
            return id == headSetId;
        }

        public static void EnableHeadSet(string setId)
        {
            headSetId = setId;
            headSetEvent?.Invoke(setId);
        }

        public static void RegistEventV2(Action<string> listener)
        {
            headSetEvent += listener;
        }

        public static void UnRegistEventV2(Action<string> listener)
        {
            headSetEvent -= listener;
        }
    }
}
