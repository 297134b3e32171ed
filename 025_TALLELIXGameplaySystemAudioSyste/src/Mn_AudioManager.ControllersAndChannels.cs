/*
 * Finds playing pooled 2D controllers by a sound's clip, reads the scene listener's position for
 * spatial routing, and prepares and checks the four volume channels when the manager is enabled.
 */
using System;
using UnityEngine;

namespace TALLELIX.GameplaySystem.AudioSystem
{
    public partial class Mn_AudioManager
    {
        #region Controller Search / Listener Utils

        /// <summary>
        /// Matches by clip, not by id. The id is resolved to its clip, then the active controllers
        /// of the music, effects and environment pools are scanned in that order, and the first one
        /// holding that clip is returned, otherwise (false, null). Two ids that share a clip
        /// therefore find the same controller. Pause, Resume and Stop use this when no usable route
        /// is cached.
        /// </summary>
        public Tuple<bool, Mn_AudioController> GetController(string id)
        {
            var clip = database.GetElement(id).Item2.GetInfo().clip;

            var musicControllers = musicPool.GetActiveComponents<Mn_AudioController>();
            for (int i = 0; i < musicControllers.Count; i++)
            {
                var c = musicControllers[i];
                if (c != null && c.GetClip() == clip)
                    return new Tuple<bool, Mn_AudioController>(true, c);
            }

            var effectControllers = effectsPool.GetActiveComponents<Mn_AudioController>();
            for (int i = 0; i < effectControllers.Count; i++)
            {
                var c = effectControllers[i];
                if (c != null && c.GetClip() == clip)
                    return new Tuple<bool, Mn_AudioController>(true, c);
            }

            var environmentControllers = environmentPool.GetActiveComponents<Mn_AudioController>();
            for (int i = 0; i < environmentControllers.Count; i++)
            {
                var c = environmentControllers[i];
                if (c != null && c.GetClip() == clip)
                    return new Tuple<bool, Mn_AudioController>(true, c);
            }

            return new Tuple<bool, Mn_AudioController>(false, null);
        }

        private Vector3 GetListenerPosition(out bool hasListener)
        {
            // Searches the scene on every call, unlike GetListenerTransformSafe. With no listener
            // it returns the origin and sets hasListener to false, so TryPlaySpatialSmart takes
            // the first eligible emitter instead of the nearest.
            var listener = FindObjectOfType<AudioListener>();
            if (listener != null)
            {
                hasListener = true;
                return listener.transform.position;
            }

            hasListener = false;
            return Vector3.zero;
        }
        #endregion

        #region Channel Setup / DB Checks

        /// <summary>
        /// Gives each channel object in settings its type. OnEnable runs this before anything else,
        /// so later volume reads and saves see initialized channels.
        /// </summary>
        private void SetChannels()
        {
            settings.GetMaster().Initialize(E_AudioChannelType.Master, false);
            settings.GetMusic().Initialize(E_AudioChannelType.Music, false);
            settings.GetEnvironment().Initialize(E_AudioChannelType.Environment, false);
            settings.GetEffects().Initialize(E_AudioChannelType.Effects, false);
        }

        /// <summary>
        /// Only logs and does not stop startup. GetPoolForChannel has no pool for None or Master,
        /// so such elements later fail in PlayPooled2D with a missing-pool warning.
        /// </summary>
        private void CheckCorrectlyChannel()
        {
            if (database != null && !database.ElementsHasCorrectChannelType())
            {
                Debug.LogError(
                    "Audio Database contains elements with incorrect channel type (None/Master).",
                    this);
            }
        }
        #endregion
    }
}
