/*
 * Plays one clip from a database entry on the attached AudioSource and tracks elapsed time itself,
 * so each frame it can tell when a non-looping clip has finished. Init copies the clip and loop
 * flag, resets the timer and starts playback. Play and Stop raise audio events carrying the
 * entry's id.
 */
using UnityEngine;
using TALLELIX.Data.DatabaseSystem;
namespace TALLELIX.GameplaySystem.AudioSystem
{
    [RequireComponent(typeof(AudioSource))]
    public class Mn_AudioController : MonoBehaviour
    {
        string id;
        AudioSource source;
        bool pause;
        /// <summary>
        /// Grows only while unpaused, so a 3 s clip paused for 1 s is found finished after about 4
        /// s of real time.
        /// </summary>
        float timePassed;
        bool loop;
        private void Awake()
        {
            source = GetComponent<AudioSource>();
        }
        private void Update()
        {
            CheckTimePassed();
        }

        public void Init(DatabaseElement<S_AudioInfo> data)
        {
            source.clip = data.GetInfo().clip;
            source.loop = data.GetInfo().loop;
            loop = data.GetInfo().loop;
            timePassed = 0;
            id = data.Getid();
            Play();
        }


        void CheckTimePassed()
        {
            if (pause) return;

            timePassed += Time.deltaTime;
            // A finished voice stops once and goes back to its pool, which hands out inactive
            // controllers.
            if (EndClip())
            {
                Stop();
                gameObject.SetActive(false);
                if (Mn_AudioManager.Instance != null)
                    Mn_AudioManager.Instance.ForgetVoice(this);
            }
        }
        bool EndClip()
        {
            // Looping voices never end here.
            return timePassed >= source.clip.length && !loop;
        }
        public void Play()
        {
            pause = false;
            source.Play();
            AudioEvents.AudioPlayed?.Invoke(id);
        }
        public void Pause()
        {
            pause = true;
            source.Pause();
        }
        public void Resume()
        {
            // Unlike Play, this raises no AudioPlayed event.
            pause = false;
            source.Play();
        }
        public void Stop()
        {
            pause = false;
            source.Stop();
            AudioEvents.AudioStopped?.Invoke(id);
        }
        public void SetVolume(float volume)
        {
            source.volume = volume;
        }
        public AudioClip GetClip()
        {
            return source.clip;
        }

    }
}
