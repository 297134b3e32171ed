// Stand-in of the Unity engine API: Graphics.Blit as a plain pixel copy (no shaders run).
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) => dest.CopyScaled(source);
    }
}
