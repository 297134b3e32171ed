/*
 * Forwards play, pause, stop and resume requests for one serialized track name to the
 * Mn_AudioManager singleton. If playOnStart is set, Start begins playback by itself. Each call
 * goes straight through Mn_AudioManager.Instance.
 */
using TALLELIX.DesignPattern.Singleton;
using UnityEngine;

namespace TALLELIX.GameplaySystem.AudioSystem
{
    public class Mn_AudioObject : MonoBehaviour
    {
        [SerializeField] string track;

        [SerializeField] bool playOnStart;

        public void Start()
        {
            if (playOnStart)
                Play();
        }

        public void Play()
        {
            Mn_AudioManager.Instance.OnPlay(track);
        }

        public void Pause()
        {
            Mn_AudioManager.Instance.OnPause(track);
        }

        public void Stop()
        {
            Mn_AudioManager.Instance.OnStop(track);
        }

        public void Resume()
        {
            Mn_AudioManager.Instance.OnResume(track);
        }
    }
}
