using System;
using TALLELIX.Data.DictionarySystem;
using TALLELIX.UtilitySystems.TimeOnlineSystem;

namespace TALLELIX.UtilitySystem.AppInfoStats
{
    /// <summary>
    /// One custom action in SO_AppStats: the sum of its values and its events by time.
    /// </summary>
    [Serializable]
    public struct S_CustomActionSeriesData
    {
        public int total;
        public S_Dictionary<S_TimeAPIResponse, S_CustomActionEvent> events;

        public void Initialize()
        {
            events.Initialize();
        }
    }
}
