using UnityEngine;

namespace Undying.GameCharacter.Player
{
    public interface IPlayer
    {
        Transform GetTransform();
    }
}
