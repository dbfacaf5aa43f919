using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Undying.GameCharacter.Player
{
    /// <summary>
    /// The main character: walks and turns its own transform.
    /// </summary>
    public class MainPlayer : MonoBehaviour, IMainPlayer
    {
        public Transform GetTransform()
        {
            return transform;
        }

        /// <summary>
        /// Walks speed units a second, one step a frame, until within stopDistance or cancelled.
        /// </summary>
        public async UniTask MoveTo(Vector3 position, float speed, float stopDistance, CancellationToken token)
        {
            while (!token.IsCancellationRequested && Vector3.Distance(transform.position, position) > stopDistance)
            {
                transform.position = Vector3.MoveTowards(transform.position, position, speed * Time.deltaTime);
                await Task.Yield();
            }
        }

        public UniTask RotateAlignAsync(Vector3 forward, CancellationToken token)
        {
            transform.forward = forward;
            return UniTask.CompletedTask;
        }
    }
}
