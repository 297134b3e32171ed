// Stand-in of the Unity engine API: the operation SendWebRequest returns (done when the reply is in).
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation() { }
    }
}
