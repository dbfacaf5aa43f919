using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Undying.GameCharacter.Player;

namespace Undying
{
    /// <summary>
    /// The character that walks to an animation's anchor and faces along it.
    /// </summary>
    public interface IMainPlayer : IPlayer
    {
        UniTask MoveTo(Vector3 position, float speed, float stopDistance, CancellationToken token);

        UniTask RotateAlignAsync(Vector3 forward, CancellationToken token);
    }
}
