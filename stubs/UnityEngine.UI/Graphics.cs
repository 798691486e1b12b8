// Stand-in for the engine's UI graphics (UnityEngine.UI Graphic, Image, Text, mesh effects): they keep their values and draw nothing.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector2 uv0;
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Material m_Material;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public RectTransform rectTransform => transform as RectTransform;

        // Without an own material a graphic renders with a default one, as in the engine.
        public virtual Material material
        {
            get { return m_Material ?? (m_Material = new Material()); }
            set { m_Material = value; }
        }

        public virtual Material materialForRendering => material;

        /// <summary>
        /// Both methods do nothing here. In Unity, SetVerticesDirty marks the mesh for a rebuild,
        /// which runs the mesh effects' ModifyMesh, and an Image's SetNativeSize sizes its rect to
        /// its sprite.
        /// </summary>
        public virtual void SetVerticesDirty() { }
        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get; set; }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    public class TextGenerator
    {
        public int fontSizeUsedForBestFit { get; internal set; }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        [SerializeField] int m_ResizeTextMaxSize = 40;
        readonly TextGenerator m_Generator = new TextGenerator();

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMaxSize { get { return m_ResizeTextMaxSize; } set { m_ResizeTextMaxSize = value; } }

        // Without layout every text fits, so best fit settles on the largest size allowed.
        public TextGenerator cachedTextGenerator
        {
            get
            {
                m_Generator.fontSizeUsedForBestFit = resizeTextMaxSize;
                return m_Generator;
            }
        }
    }

    public class VertexHelper
    {
        readonly List<UIVertex> m_Stream = new List<UIVertex>();

        public void Clear() => m_Stream.Clear();
        public void GetUIVertexStream(List<UIVertex> stream) { stream.Clear(); stream.AddRange(m_Stream); }
        public void AddUIVertexTriangleStream(List<UIVertex> verts) => m_Stream.AddRange(verts);
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        Graphic m_Graphic;

        protected Graphic graphic => m_Graphic ?? (m_Graphic = GetComponent<Graphic>());

        public abstract void ModifyMesh(VertexHelper vh);
    }

    public class Mask : UIBehaviour
    {
    }
}
