/*
 * Builds an outline by copying the whole vertex stream eight times, shifted to the four diagonal
 * and four axis offsets of effectDistance and recoloured to effectColor. The original vertices end
 * up last, so glyphs draw over their outlines. Property setters mark the graphic's vertices dirty
 * so ModifyMesh reruns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

///
/// This is a UI Outline (added to Text) implemented as a Unity Mesh Effect.
///
public class NicerOutline : BaseMeshEffect
{
    [SerializeField]
    private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
    [SerializeField]
    private Vector2 m_EffectDistance = new Vector2(1f, -1f);
    [SerializeField]
    private bool m_UseGraphicAlpha = true;

    public Color effectColor
    {
        get { return m_EffectColor; }
        set
        {
            m_EffectColor = value;
            if (graphic != null)
                graphic.SetVerticesDirty();
        }
    }

    public Vector2 effectDistance
    {
        get { return m_EffectDistance; }
        set
        {
            // Each axis is clamped to -600..600, so (700, -5) is stored as (600, -5). An unchanged
            // value does not dirty the mesh.
            if (value.x > 600)
                value.x = 600;
            if (value.x < -600)
                value.x = -600;
            if (value.y > 600)
                value.y = 600;
            if (value.y < -600)
                value.y = -600;

            if (m_EffectDistance == value)
                return;

            m_EffectDistance = value;

            if (graphic != null)
                graphic.SetVerticesDirty();
        }
    }

    public bool useGraphicAlpha
    {
        get
        {
            return m_UseGraphicAlpha;
        }
        set
        {
            m_UseGraphicAlpha = value;
            if (graphic != null)
                graphic.SetVerticesDirty();
        }
    }

    protected void ApplyShadowZeroAlloc(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
    {
        // Pre-sizing to twice the count lets the Add calls in this pass append without repeatedly
        // growing the list.
        var neededCpacity = verts.Count * 2;
        if (verts.Capacity < neededCpacity)
            verts.Capacity = neededCpacity;

        // Each pass appends an untouched copy of vertex i, then turns slot i into the shifted,
        // recoloured outline vertex. The appended copies become the next pass's range.
        for (int i = start; i < end; ++i)
        {
            UIVertex vt = verts[i];
            verts.Add(vt);

            Vector3 v = vt.position;
            v.x += x;
            v.y += y;
            vt.position = v;
            var newColor = color;
            // verts[i] still holds the original here, so the outline follows the glyph's alpha.
            // Effect alpha 128 on a vertex of alpha 255 stays 128, and a transparent vertex stays
            // transparent.
            if (m_UseGraphicAlpha)
                newColor.a = (byte)((newColor.a * verts[i].color.a) / 255);
            vt.color = newColor;
            verts[i] = vt;
        }
    }

    protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
    {
        var neededpCapacity = verts.Count * 2;
        if (verts.Capacity < neededpCapacity)
            verts.Capacity = neededpCapacity;

        ApplyShadowZeroAlloc(verts, color, start, end, x, y);
    }

    public override void ModifyMesh(VertexHelper vh)
    {
        var verts = new List<UIVertex>();
        vh.GetUIVertexStream(verts);

        if (!IsActive())
            return;

        Text text = GetComponent<Text>();
        float distanceOffset = 1;
        // Best fit can shrink the font below its maximum. A used size of 30 with resizeTextMaxSize
        // 41 gives 30 / 40 = 0.75, which thins the outline to match.
        if (text && text.resizeTextForBestFit)
        {
            distanceOffset = text.cachedTextGenerator.fontSizeUsedForBestFit / (float)(text.resizeTextMaxSize - 1);
        }

        float effectX = effectDistance.x * distanceOffset;
        float effectY = effectDistance.y * distanceOffset;

        int start = 0;
        int end = verts.Count;
        // With N vertices, the first pass covers 0..N. After eight passes the list holds 9N
        // vertices: the first 8N are outline copies and the last N are the original glyphs.
        ApplyShadow(verts, effectColor, start, verts.Count, effectX, effectY);

        start = end;
        end = verts.Count;
        ApplyShadow(verts, effectColor, start, verts.Count, effectX, -effectY);

        start = end;
        end = verts.Count;
        ApplyShadow(verts, effectColor, start, verts.Count, -effectX, effectY);

        start = end;
        end = verts.Count;
        ApplyShadow(verts, effectColor, start, verts.Count, -effectX, -effectY);


        start = end;
        end = verts.Count;
        ApplyShadow(verts, effectColor, start, verts.Count, effectX, 0);
        start = end;
        end = verts.Count;
        ApplyShadow(verts, effectColor, start, verts.Count, -effectX, 0);
        start = end;
        end = verts.Count;
        ApplyShadow(verts, effectColor, start, verts.Count, 0, effectY);
        start = end;
        end = verts.Count;
        ApplyShadow(verts, effectColor, start, verts.Count, 0, -effectY);

        vh.Clear();

        vh.AddUIVertexTriangleStream(verts);
    }
}
