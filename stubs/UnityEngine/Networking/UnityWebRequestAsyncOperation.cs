// Stand-in of the Unity engine API: the operation SendWebRequest returns (done when the reply is in; `completed` on the main thread).
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }

        public UnityWebRequest webRequest { get; }
    }
}
