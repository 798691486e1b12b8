// Stand-in for TextMesh Pro (TMPro): text components that keep their values and lay each character out as one quad.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TMP_VertexDataUpdateFlags
    {
        Colors32 = 16
    }

    public struct TMP_CharacterInfo
    {
        public bool isVisible;
        public int vertexIndex;
    }

    public struct TMP_LinkInfo
    {
        internal string linkID;

        public string GetLinkID() => linkID;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        /// <summary>
        /// ForceMeshUpdate never fills this, so it stays empty; TextMesh Pro fills it from the
        /// text's link tags.
        /// </summary>
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        static readonly Regex s_Tags = new Regex("<[^>]*>");

        [SerializeField] string m_text = "";
        [SerializeField] float m_fontSize = 36f;
        [SerializeField] bool m_enableWordWrapping = true;
        readonly TMP_TextInfo m_TextInfo = new TMP_TextInfo();
        Mesh m_Mesh;

        public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }
        public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }
        public bool enableWordWrapping { get { return m_enableWordWrapping; } set { m_enableWordWrapping = value; } }
        public TMP_TextInfo textInfo => m_TextInfo;
        public Mesh mesh => m_Mesh ?? (m_Mesh = new Mesh());

        public float alpha
        {
            get { return color.a; }
            set { Color c = color; c.a = value; color = c; }
        }

        // Lays the text out on one line, one quad of four vertices (one font size wide) for each
        // visible character, rich-text tags left out.
        public void ForceMeshUpdate()
        {
            string shown = s_Tags.Replace(m_text, "");
            var info = new TMP_CharacterInfo[shown.Length];
            int quads = 0;
            for (int i = 0; i < shown.Length; i++)
            {
                bool visible = !char.IsWhiteSpace(shown[i]);
                info[i] = new TMP_CharacterInfo { isVisible = visible, vertexIndex = visible ? 4 * quads++ : 0 };
            }
            var vertices = new Vector3[4 * quads];
            var colors = new Color32[4 * quads];
            for (int i = 0, q = 0; i < shown.Length; i++)
            {
                if (!info[i].isVisible)
                    continue;
                float x = i * m_fontSize;
                vertices[4 * q] = new Vector3(x, 0f, 0f);
                vertices[4 * q + 1] = new Vector3(x, m_fontSize, 0f);
                vertices[4 * q + 2] = new Vector3(x + m_fontSize, m_fontSize, 0f);
                vertices[4 * q + 3] = new Vector3(x + m_fontSize, 0f, 0f);
                for (int v = 0; v < 4; v++)
                    colors[4 * q + v] = color;
                q++;
            }
            m_TextInfo.characterCount = shown.Length;
            m_TextInfo.characterInfo = info;
            mesh.vertices = vertices;
            mesh.colors32 = colors;
        }

        /// <summary>
        /// Does nothing in this stub; in TextMesh Pro it copies the changed vertex data into the
        /// mesh. Here ForceMeshUpdate and SetVertices write the mesh directly.
        /// </summary>
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }
        /// <summary>
        /// Empty here; in TextMesh Pro it hands the given mesh to the text's renderer.
        /// </summary>
        public void UpdateGeometry(Mesh mesh, int index) { }
        public void SetVertices(Vector3[] vertices) => mesh.vertices = vertices;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public static class TMP_TextUtilities
    {
        // Links have no place on a screen that is never drawn, so no point is over one.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) => -1;
    }
}
