/*
 * Holds one animation player per main character, looks it up by member type, and reports whether
 * either one is playing.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{

    [Serializable]
    public class MainCharacterAnimationPlayers
    {
        [SerializeField] private AnimationPlayer anlingAnimationPlayer;
        [SerializeField] private AnimationPlayer codyAnimationPlayer;

        public AnimationPlayer GetAnimationPlayer(MemberType memberType)
        {
            switch (memberType)
            {
                case MemberType.Anling:
                    return anlingAnimationPlayer;
                case MemberType.Cody:
                    return codyAnimationPlayer;
            }

            // Member types other than Anling and Cody get null.
            return null;
        }

        public bool AnyAnimationPlayerIsPlaying()
        {
            // Because && binds tighter than ||, each player is null-checked before Playing is
            // read, and an unassigned player counts as not playing.
            return anlingAnimationPlayer != null && anlingAnimationPlayer.Playing ||
                   codyAnimationPlayer != null && codyAnimationPlayer.Playing;
        }
    }
}
