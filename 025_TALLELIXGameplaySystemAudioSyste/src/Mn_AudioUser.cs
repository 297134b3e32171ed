/*
 * Exposes audio commands as instance methods that raise the static AudioEvents delegates rather
 * than calling the manager directly. Play-state calls carry a caller-supplied id, while volume and
 * mute calls use the serialized channelType. Each null-conditional Invoke does nothing when no
 * listener is subscribed.
 */
using UnityEngine;

namespace TALLELIX.GameplaySystem.AudioSystem
{
    public class Mn_AudioUser : MonoBehaviour
    {
        [SerializeField] public E_AudioChannelType channelType;

        public void Play(string id) => AudioEvents.AudioPlay?.Invoke(id);

        public void Pause(string id) => AudioEvents.AudioPause?.Invoke(id);

        public void Resume(string id) => AudioEvents.AudioResume?.Invoke(id);

        public void Stop(string id) => AudioEvents.AudioStop?.Invoke(id);

        public void ChangeVolume(float newVolume) => AudioEvents.VolumeChange?.Invoke(newVolume, channelType);

        public void MuteChannel() => AudioEvents.MuteChannel?.Invoke(channelType);

        public void UnmuteChannel() => AudioEvents.UnmuteChannel?.Invoke(channelType);
    }
}
