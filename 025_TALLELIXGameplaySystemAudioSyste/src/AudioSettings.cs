/*
 * Holds the four serialized channels (master, music, environment, effects) and routes
 * channel-typed requests to the matching one. The On handlers take the same arguments as
 * AudioEvents.VolumeChange, MuteChannel and UnmuteChannel. Each one forwards to an AudioChannel,
 * which updates its own state and raises VolumeChanged.
 */
namespace TALLELIX.GameplaySystem.AudioSystem
{
	[System.Serializable]
	public class AudioSettings
	{
		[UnityEngine.SerializeField]
		private AudioChannel masterChannel;

		[UnityEngine.SerializeField]
		private AudioChannel musicChannel;

		[UnityEngine.SerializeField]
		private AudioChannel environmentChannel;

		[UnityEngine.SerializeField]
		private AudioChannel effectsChannel;

		/// <summary>
		/// Any other type, such as None, is ignored. The channel clamps to 0..1 and raises
		/// VolumeChanged only when unmuted, so a muted channel keeps the new level for its next
		/// Unmute.
		/// </summary>
		public void OnVolumeChange(float volume, E_AudioChannelType channelType)
		{
			switch (channelType)
			{
				case E_AudioChannelType.Master:
					masterChannel.SetVolume(volume);
					break;
				case E_AudioChannelType.Music:
					musicChannel.SetVolume(volume);
					break;
				case E_AudioChannelType.Environment:
					environmentChannel.SetVolume(volume);
					break;
				case E_AudioChannelType.Effects:
					effectsChannel.SetVolume(volume);
					break;
			}
		}

		/// <summary>
		/// Mute keeps the stored volume and announces 0 for that channel.
		/// </summary>
		public void OnMuteChannel(E_AudioChannelType channelType)
		{
			switch (channelType)
			{
				case E_AudioChannelType.Master:
					masterChannel.Mute();
					break;
				case E_AudioChannelType.Music:
					musicChannel.Mute();
					break;
				case E_AudioChannelType.Environment:
					environmentChannel.Mute();
					break;
				case E_AudioChannelType.Effects:
					effectsChannel.Mute();
					break;
			}
		}

		public void OnUnmuteChannel(E_AudioChannelType channelType)
		{
			switch (channelType)
			{
				case E_AudioChannelType.Master:
					masterChannel.Unmute();
					break;
				case E_AudioChannelType.Music:
					musicChannel.Unmute();
					break;
				case E_AudioChannelType.Environment:
					environmentChannel.Unmute();
					break;
				case E_AudioChannelType.Effects:
					effectsChannel.Unmute();
					break;
			}
		}

		/// <summary>
		/// Returns null for types that have no channel. The Get accessors below return the fields
		/// directly.
		/// </summary>
		public AudioChannel GetAudioChannel(E_AudioChannelType channelType)
		{
			switch (channelType)
			{
				case E_AudioChannelType.Master:
					return masterChannel;
				case E_AudioChannelType.Music:
					return musicChannel;
				case E_AudioChannelType.Environment:
					return environmentChannel;
				case E_AudioChannelType.Effects:
					return effectsChannel;
				default:
					return null;
			}
		}

		public AudioChannel GetMaster()
		{
			return masterChannel;
		}

		public AudioChannel GetMusic()
		{
			return musicChannel;
		}

		public AudioChannel GetEnvironment()
		{
			return environmentChannel;
		}

		public AudioChannel GetEffects()
		{
			return effectsChannel;
		}
	}
}
