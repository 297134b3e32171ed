using TALLELIX.Data.DatabaseSystem;
using UnityEngine;

namespace TALLELIX.GameplaySystem.AudioSystem
{
    [CreateAssetMenu(menuName = "TALLELIX/Database/Audio Database", fileName = "Audio Database")]
    public class SO_AudioDatabase : SO_SimpleDatabase<S_AudioInfo>
    {
        /// <summary>
        /// False if any entry uses None or Master, which are not valid channels for a sound.
        /// </summary>
        public bool ElementsHasCorrectChannelType()
        {
            foreach (DatabaseElement<S_AudioInfo> element in elements)
            {
                if (element.GetInfo().channelType == E_AudioChannelType.None
                 || element.GetInfo().channelType == E_AudioChannelType.Master)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
