// Stand-in for the engine's renderers and render assets (Renderer, SpriteRenderer, Material, Shader, Texture, Sprite, Mesh, Gradient, ...): they keep their values and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] Material m_Material;
        bool m_Instanced;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";

        public Material sharedMaterial
        {
            get { return m_Material; }
            set { m_Material = value; m_Instanced = false; }
        }

        // As in the engine, the first read gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!m_Instanced)
                {
                    m_Material = m_Material != null ? Instantiate(m_Material) : new Material();
                    m_Instanced = true;
                }
                return m_Material;
            }
            set { sharedMaterial = value; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class SpriteMask : Renderer
    {
        public Vector2 size { get; set; }
    }

    public class LineRenderer : Renderer
    {
        readonly List<Vector3> m_Positions = new List<Vector3>();

        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;

        public void SetPosition(int index, Vector3 position)
        {
            // An index past the end grows the list with zero vectors in this stub, unlike Unity,
            // where the index must be below positionCount.
            while (m_Positions.Count <= index)
                m_Positions.Add(Vector3.zero);
            m_Positions[index] = position;
        }
    }

    public class Sprite : Object
    {
        public Bounds bounds { get; set; }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class RenderTexture : Texture
    {
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            if (!s_Ids.TryGetValue(name, out int id))
                s_Ids[name] = id = s_Ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        static readonly int s_ColorId = Shader.PropertyToID("_Color");

        // Written copy-on-write, so that a copy made by Instantiate shares nothing it changes.
        Dictionary<int, Vector4> m_Vectors = new Dictionary<int, Vector4>();
        Dictionary<int, float> m_Floats = new Dictionary<int, float>();

        /// <summary>
        /// Unity's Material has no parameterless constructor, so outside this stub a material needs
        /// a shader or another material to copy.
        /// </summary>
        internal Material()
        {
        }

        public Color color
        {
            get { Vector4 v = m_Vectors.TryGetValue(s_ColorId, out Vector4 c) ? c : new Vector4(1f, 1f, 1f, 1f); return new Color(v.x, v.y, v.z, v.w); }
            set { SetColor(s_ColorId, value); }
        }

        public Vector2 mainTextureOffset { get; set; }

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => SetVector(nameID, value);
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => m_Vectors = new Dictionary<int, Vector4>(m_Vectors) { [nameID] = value };
        public void SetFloat(int nameID, float value) => m_Floats = new Dictionary<int, float>(m_Floats) { [nameID] = value };

        internal Vector4 GetVector(int nameID) => m_Vectors.TryGetValue(nameID, out Vector4 v) ? v : default(Vector4);
        internal float GetFloat(int nameID) => m_Floats.TryGetValue(nameID, out float f) ? f : 0f;
    }

    [Serializable]
    public class Gradient
    {
        // Colours at evenly spaced times from 0 to 1; a new gradient runs from opaque white to opaque white, as in the engine.
        [SerializeField] Color[] m_Colors = { Color.white, Color.white };

        public Color Evaluate(float time)
        {
            float x = Mathf.Clamp01(time) * (m_Colors.Length - 1);
            int i = Math.Min((int)x, m_Colors.Length - 2);
            return Color.Lerp(m_Colors[i], m_Colors[i + 1], x - i);
        }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Color32[] m_Colors = new Color32[0];

        // The engine hands out and takes copies of the arrays.
        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); } }
        public Color32[] colors32 { get { return (Color32[])m_Colors.Clone(); } set { m_Colors = (Color32[])value.Clone(); } }
        public int vertexCount => m_Vertices.Length;
    }

    public static class Graphics
    {
        /// <summary>
        /// This stub leaves dest untouched, unlike Unity, where Blit draws the source into the
        /// destination through the material's shader.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }
}
