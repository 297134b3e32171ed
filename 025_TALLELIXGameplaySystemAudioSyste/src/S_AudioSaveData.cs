/*
 * Stores channel volumes as two parallel lists, where audioVolumes[i] belongs to audioChannels[i].
 */
using System.Collections.Generic;
using UnityEngine.Audio;

namespace TALLELIX.GameplaySystem.AudioSystem
{
    public struct S_AudioSaveData
    /*That's to serialize and load a start clip setup */
    {
        public List<E_AudioChannelType> audioChannels;
        public List<float> audioVolumes;

        public float GetCorrespondingVolume(E_AudioChannelType channelType)
        {
            // Both lists must be non-null, and audioVolumes must be at least as long as
            // audioChannels; with duplicate channels, the first match wins.
            for (int i = 0; i < audioChannels.Count; i++)
            {
                if (audioChannels[i] == channelType) return audioVolumes[i];
            }

            // An absent channel reads as volume 0 rather than signalling that no entry exists.
            return 0;
        }
    }
}
