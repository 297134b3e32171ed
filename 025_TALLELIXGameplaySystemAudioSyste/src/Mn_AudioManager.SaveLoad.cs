/*
 * Persists the four channel volumes. GetCurrentData builds a snapshot, SaveData writes it to a
 * fixed file, LoadData reads it back into the channel settings and pushes the mix to playing
 * sources, and HasChanged compares a snapshot with the current volumes. Only volumes are stored,
 * and mute state is not part of the data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TALLELIX.Data.SaveSystem;

namespace TALLELIX.GameplaySystem.AudioSystem
{
    public partial class Mn_AudioManager
    {
        #region Save / Load / HasChanged (IAutoSaveObject)

        public object GetCurrentData()
        {
            var data = new S_AudioSaveData();

            // This list and the volume list are parallel: the volume at each index belongs to the
            // channel at the same index, in the order Master, Music, Environment, Effects.
            data.audioChannels = new List<E_AudioChannelType>()
            {
                E_AudioChannelType.Master,
                E_AudioChannelType.Music,
                E_AudioChannelType.Environment,
                E_AudioChannelType.Effects
            };

            // These are stored volumes read without the mute check in GetAudibleVolume, so a muted
            // channel saves its volume, not 0.
            data.audioVolumes = new List<float>()
            {
                settings.GetMaster().GetVolume(),
                settings.GetMusic().GetVolume(),
                settings.GetEnvironment().GetVolume(),
                settings.GetEffects().GetVolume()
            };

            return data;
        }

        public void SaveData()
        {
            TALLELIX.Data.SaveSystem.SaveSystem.Save(
                (S_AudioSaveData)GetCurrentData(),
                fileName: "audioSaveData",
                folderPath: "DefaultPath");
        }

        public void LoadData()
        {
            // On first run the file is created from the current settings, so the load that follows
            // reads back the values already in use.
            if (!TALLELIX.Data.SaveSystem.SaveSystem.FileExists(fileName: "audioSaveData", folderPath: "DefaultPath"))
                SaveData();

            var load = TALLELIX.Data.SaveSystem.SaveSystem.Load<S_AudioSaveData>(
                fileName: "audioSaveData",
                folderPath: "DefaultPath");

            settings.GetMaster().SetVolume(load.GetCorrespondingVolume(E_AudioChannelType.Master));
            settings.GetMusic().SetVolume(load.GetCorrespondingVolume(E_AudioChannelType.Music));
            settings.GetEnvironment().SetVolume(load.GetCorrespondingVolume(E_AudioChannelType.Environment));
            settings.GetEffects().SetVolume(load.GetCorrespondingVolume(E_AudioChannelType.Effects));

            // Apply right away to active sources (both 2D & spatial)
            ApplyVolumesToAllActive();
        }

        /// <summary>
        /// The cast throws InvalidCastException when other is not an S_AudioSaveData. Volumes are
        /// compared with exact float equality, so any difference, however small, counts as a
        /// change.
        /// </summary>
        public bool HasChanged(object other)
        {
            var otherData = (S_AudioSaveData)other;
            var current = (S_AudioSaveData)GetCurrentData();

            bool changedMaster = current.GetCorrespondingVolume(E_AudioChannelType.Master) !=
                                 otherData.GetCorrespondingVolume(E_AudioChannelType.Master);

            bool changedMusic = current.GetCorrespondingVolume(E_AudioChannelType.Music) !=
                                otherData.GetCorrespondingVolume(E_AudioChannelType.Music);

            bool changedEnv = current.GetCorrespondingVolume(E_AudioChannelType.Environment) !=
                              otherData.GetCorrespondingVolume(E_AudioChannelType.Environment);

            bool changedFx = current.GetCorrespondingVolume(E_AudioChannelType.Effects) !=
                             otherData.GetCorrespondingVolume(E_AudioChannelType.Effects);

            return changedMaster || changedMusic || changedEnv || changedFx;
        }
        #endregion
    }
}
