/*
 * Public per-channel volume and mute controls. Each setter changes settings and then reapplies the
 * mix to all playing 2D and spatial sources.
 */
using UnityEngine;
using TALLELIX.Data.DatabaseSystem;

namespace TALLELIX.GameplaySystem.AudioSystem
{
    public partial class Mn_AudioManager
    {
        #region Public Volume API (all channels)

        public float GetVolume(E_AudioChannelType channelType)
        {
            return settings.GetAudioChannel(channelType).GetVolume();
        }

        public void SetChannelVolume(E_AudioChannelType channelType, float volume01)
        {
            // The value is clamped before storing, so 1.4 is stored as 1 and -0.2 as 0.
            volume01 = Mathf.Clamp01(volume01);
            settings.OnVolumeChange(volume01, channelType);
            ApplyVolumesToAllActive();
        }

        public void MuteChannel(E_AudioChannelType channelType)
        {
            settings.OnMuteChannel(channelType);
            ApplyVolumesToAllActive();
        }

        public void UnmuteChannel(E_AudioChannelType channelType)
        {
            settings.OnUnmuteChannel(channelType);
            ApplyVolumesToAllActive();
        }
        #endregion
    }
}
