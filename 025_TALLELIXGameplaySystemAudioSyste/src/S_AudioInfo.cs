/*
 * Serializable per-clip settings: the clip itself, whether it loops, and the channel it belongs
 * to.
 */
using System;
using UnityEngine;

namespace TALLELIX.GameplaySystem.AudioSystem
{
    [Serializable]
    public struct S_AudioInfo
    {
        [SerializeField] public AudioClip clip;
        [SerializeField] public bool loop;
        [SerializeField] public E_AudioChannelType channelType;
    }
}
