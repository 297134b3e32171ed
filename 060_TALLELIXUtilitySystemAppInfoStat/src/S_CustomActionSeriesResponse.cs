using System;
using TALLELIX.Data.DictionarySystem;

namespace TALLELIX.UtilitySystem.AppInfoStats
{
    /// <summary>
    /// One custom action in the stats reply: the sum of its values and its events by Unix time in
    /// milliseconds, as text.
    /// </summary>
    [Serializable]
    public class S_CustomActionSeriesResponse
    {
        public int total;
        public S_Dictionary<string, S_CustomActionEvent> events;
    }
}
