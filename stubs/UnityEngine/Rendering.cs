// Stand-in for the Unity engine (not Unity itself): a renderer is not rebuilt. Camera.Render calls
// OnPostRender of the behaviours on its object, and GL keeps the line vertices drawn there.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public class Camera : Behaviour
    {
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor;
        public RenderTexture targetTexture;

        /// <summary>Clears what GL keeps, then lets the behaviours on this object draw.</summary>
        public void Render()
        {
            GL.Clear();
            foreach (MonoBehaviour mb in gameObject.m_components.OfType<MonoBehaviour>().ToList()) Engine.Send(mb, "OnPostRender");
        }
    }

    public class RenderTexture : Texture
    {
        public int depth;
        public bool useMipMap;
        public bool autoGenerateMips = true;
        public FilterMode filterMode;
        public int anisoLevel;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }
    }

    public class Material : Object
    {
        public bool SetPass(int pass) { return true; }
    }

    /// <summary>Records the vertices drawn since the last Camera.Render.</summary>
    public static class GL
    {
        public const int LINES = 1;

        static readonly List<Vector3> s_vertices = new List<Vector3>();

        /// <summary>Stand-in only: the vertices drawn, in order; two make a line.</summary>
        public static IReadOnlyList<Vector3> vertices { get { return s_vertices; } }

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(UnityEngine.Color c) { }
        public static void Vertex(Vector3 v) { s_vertices.Add(v); }
        internal static void Clear() { s_vertices.Clear(); }
    }
}
