// Stand-in of the Unity engine API: the UnityEngine.Assertions namespace (only what the toolkit calls: its using line).
namespace UnityEngine.Assertions
{
    public static class Assert { }
}
