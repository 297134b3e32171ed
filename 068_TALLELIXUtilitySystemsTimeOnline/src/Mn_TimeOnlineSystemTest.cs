/*
 * Coroutine check that fetches an online time, waits five seconds, then asks how much time has
 * passed since that first reading and logs it in seconds.
 */
using System.Collections;
using UnityEngine;

namespace TALLELIX.UtilitySystems.TimeOnlineSystem
{
    public class Mn_TimeOnlineSystemTest : MonoBehaviour
    {
        private IEnumerator Start()
        {
            S_OnlineDateTime? onlineDateTime1 = null;

            Debug.Log("Ask online time 1");

            OnlineDataTimeUtils.GetOnlineTime(this, (value, error) =>
            {
                if (error)
                {
                    Debug.LogError("Error getting online time");
                    return;
                }

                onlineDateTime1 = value;
            });

            // The callback sets the value only on success, so after an error the coroutine stays
            // suspended here.
            yield return new WaitUntil(() => onlineDateTime1.HasValue);

            Debug.Log("Wait for 5 seconds");

            yield return new WaitForSeconds(5);

            Debug.Log("Ask online time 2");

            // The first reading serves as the reference point, and the callback reports back
            // through the same value and error pair.
            OnlineDataTimeUtils.HasPassedTime(this, onlineDateTime1.Value, (value, error) =>
            {
                if (error)
                {
                    Debug.LogError("Error getting online time");
                    return;
                }

                Debug.Log("Time passed: " + value.GetSeconds());
            });

        }
    }
}
