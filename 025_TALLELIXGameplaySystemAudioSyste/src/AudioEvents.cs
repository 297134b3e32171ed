/*
 * Static UnityEvents shared across the audio system: string-identified playback requests with
 * matching past-tense notifications, and per-channel volume and mute messages keyed by
 * E_AudioChannelType. Because the fields are static, listeners stay attached until they are
 * removed.
 */
using UnityEngine.Events;

namespace TALLELIX.GameplaySystem.AudioSystem
{
	public static class AudioEvents
	{
		// -- Audio de sistema
		public static UnityEvent<string> AudioPlay = new UnityEvent<string>();
		public static UnityEvent<string> AudioPlayed = new UnityEvent<string>();

		public static UnityEvent<string> AudioPause = new UnityEvent<string>();

		public static UnityEvent<string> AudioStop = new UnityEvent<string>();
		public static UnityEvent<string> AudioStopped = new UnityEvent<string>();

		public static UnityEvent<string> AudioResume = new UnityEvent<string>();

		// -- Globales / Canales de audio

		// Event that is executed when a volume changes for any channel
		public static UnityEvent<float, E_AudioChannelType> VolumeChange = new UnityEvent<float, E_AudioChannelType>();

		/// <summary>
		/// Raised by AudioChannel with the level to apply: 0 on Mute, and the stored volume on
		/// Unmute or on SetVolume while unmuted.
		/// </summary>
		public static UnityEvent<float, E_AudioChannelType> VolumeChanged = new UnityEvent<float, E_AudioChannelType>();

		public static UnityEvent<E_AudioChannelType> MuteChannel = new UnityEvent<E_AudioChannelType>();

		public static UnityEvent<E_AudioChannelType> UnmuteChannel = new UnityEvent<E_AudioChannelType>();
	}
}
