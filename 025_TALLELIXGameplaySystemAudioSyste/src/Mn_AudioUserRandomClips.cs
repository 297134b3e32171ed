/*
 * Plays a random track name from a serialized RandomicList through Mn_AudioManager and remembers
 * it in lastClip, so later stop, pause and resume calls target that same track. Until Play has
 * run, lastClip is empty and those three calls do nothing.
 */
using UnityEngine;
using TALLELIX.DesignPattern.Singleton;
using TALLELIX.UtilitySystems.RandomicListElementsSystem;

namespace TALLELIX.GameplaySystem.AudioSystem
{
    public class Mn_AudioUserRandomClips : MonoBehaviour
    {
        [RandomicList][SerializeField] private RandomicList<string> clips = new RandomicList<string>();
        
        private string lastClip = "";

        public virtual void Play()
        {
            // Each Play overwrites lastClip, so an earlier clip that is still sounding can no
            // longer be reached by Stop, OnPause or OnResume.
            lastClip = clips.GetRandomElement();
            Mn_AudioManager.Instance.OnPlay(lastClip);
        }

        public virtual void Stop()
        {
            if (!string.IsNullOrEmpty(lastClip))
                Mn_AudioManager.Instance.OnStop(lastClip);
        }
        
        public virtual void OnPause()
        {
            if (!string.IsNullOrEmpty(lastClip))
                Mn_AudioManager.Instance.OnPause(lastClip);
        }

        public virtual void OnResume()
        {
            if (!string.IsNullOrEmpty(lastClip))
                Mn_AudioManager.Instance.OnResume(lastClip);
        }
    }
}
