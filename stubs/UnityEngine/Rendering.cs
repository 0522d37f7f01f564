// Stand-in for the Unity engine: what the scripts set on renderers, meshes, UI and audio. Nothing is
// drawn; a sound played is printed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Component
    {
        // The newest camera is the main one.
        public Camera() { main = this; }

        /// <summary>
        /// Set only by the constructor, so tags and enabled state play no part, unlike Unity, which
        /// returns an enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main { get; private set; }
    }

    public class Canvas : Component
    {
    }

    public class Material : Object
    {
        public Color color = new Color(1, 1, 1);
    }

    public class MeshRenderer : Component
    {
        Material[] shared = new Material[0];
        bool own;

        // Like Unity's: the first read gives this renderer its own copies of the materials.
        public Material[] materials
        {
            get
            {
                if (!own)
                    shared = shared.Select(m => new Material { name = m.name, color = m.color }).ToArray();
                own = true;
                return shared;
            }
            set { shared = value; own = false; }
        }
    }

    public class LineRenderer : Component
    {
        Vector3[] positions = new Vector3[0];

        public int positionCount { get { return positions.Length; } }

        public void SetVertexCount(int count) { Array.Resize(ref positions, count); }
        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices;
        public Vector2[] uv;
        public int[] triangles;

        /// <summary>
        /// Gives only a size, worked out from the vertices on each read; Unity's bounds also carry
        /// a center.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Func<Func<Vector3, float>, float> size = axis => vertices.Max(axis) - vertices.Min(axis);
                return new Bounds { size = new Vector3(size(v => v.x), size(v => v.y), size(v => v.z)) };
            }
        }
    }

    public struct Bounds
    {
        public Vector3 size;
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    // Straight lines between the keys.
    public class AnimationCurve
    {
        List<Vector2> keys = new List<Vector2>();

        public void AddKey(float time, float value)
        {
            keys.Add(new Vector2(time, value));
            keys.Sort((a, b) => a.x.CompareTo(b.x));
        }

        public float Evaluate(float time)
        {
            if (keys.Count == 0)
                return 0;
            int next = keys.FindIndex(k => k.x > time);
            if (next <= 0)
                return keys[next < 0 ? keys.Count - 1 : 0].y;
            Vector2 a = keys[next - 1], b = keys[next];
            return a.y + (b.y - a.y) * (time - a.x) / (b.x - a.x);
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1)
        {
            Console.WriteLine("sound {0} at {1}, volume {2}", clip.name, position, volume);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public Color color;
        public string text;
    }
}
