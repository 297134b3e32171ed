using UnityEngine;

namespace TALLELIX.GameplaySystem.AudioSystem
{
	[System.Serializable]
	public class AudioChannel
	{
		[SerializeField, Range(0f, 1f)]
		private float volume;

		/// <summary>
		/// Not serialized; Initialize must be called before events carry the right channel.
		/// </summary>
		private E_AudioChannelType channelType;

		private bool channelMuted;

		public void Initialize(E_AudioChannelType _channelType, bool _channelMuted)
		{
			channelType = _channelType;
			channelMuted = _channelMuted;
		}

		// -- Unmute and mute channel methods

		/// <summary>
		/// No longer muted
		/// </summary>
		public void Unmute()
		{
			channelMuted = false;
			// Broadcasts the stored volume so listeners restore it.
			AudioEvents.VolumeChanged?.Invoke(volume, channelType);
		}

		/// <summary>
		/// Sets a volume of 0 for this channel, to completely mute it
		/// </summary>
		public void Mute()
		{
			channelMuted = true;
			// Broadcasts 0 but keeps the stored volume for Unmute.
			AudioEvents.VolumeChanged?.Invoke(0f, channelType);
		}

		// -- Volume setter and getter

		/// <summary>
		/// Sets a volume of the channel, and apply it if not muted
		/// </summary>
		public void SetVolume(float _volume)
		{
			volume = Mathf.Clamp01(_volume);

			// While muted the new volume is stored but not broadcast.
			if (!channelMuted)
			{
				AudioEvents.VolumeChanged?.Invoke(volume, channelType);
			}
		}

		/// <summary>
		/// True while the channel is muted
		/// </summary>
		public bool IsMuted()
		{
			return channelMuted;
		}

		/// <summary>
		/// Returns the current volume of this channel
		/// </summary>
		public float GetVolume()
		{
			return volume;
		}
	}

}
