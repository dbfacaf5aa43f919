using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Undying.GameCharacter.Player;

namespace Undying
{
    /// <summary>
    /// Base of the players that animate a character; the subclass does the play in OnPlay.
    /// </summary>
    public abstract class AnimationPlayer : MonoBehaviour
    {
        protected bool _playing;

        public bool Playing => _playing;

        public IPlayer AnimatedPlayer { get; private set; }

        public UniTask Play(CancellationToken token, IPlayer animatedPlayer)
        {
            AnimatedPlayer = animatedPlayer;
            _playing = true;
            return OnPlay(token);
        }

        public void Stop()
        {
            OnStop();
            End();
        }

        public void Pause()
        {
            OnPause();
        }

        public void Resume()
        {
            OnResume();
        }

        public void End()
        {
            _playing = false;
        }

        protected abstract UniTask OnPlay(CancellationToken token);

        protected abstract void OnStop();

        protected abstract void OnPause();

        protected abstract void OnResume();

        public abstract void SetAnchor(Transform anchor);

        public abstract float GetProgress();
    }
}
