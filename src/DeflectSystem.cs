/*
 * Emits particles tinted by stone colour: Emit swaps the renderer material to the one mapped from
 * the StoneColor, then emits n particles from the ParticleSystem cached in Awake.
 */
using UnityEngine;


public class DeflectSystem : MonoBehaviour {

    public Material material01;
    public Material material02;
    public Material material03;
    public Material material04;
    public Material material05;
    public Material material06;

    ParticleSystem psystem;

    public void Awake()
    {
        psystem = gameObject.GetComponent<ParticleSystem>();
    }

    public void Emit(int n, StoneColor color)
    {
        // The material is set on the renderer, so particles already alive change too; colours
        // without a case get a null material.
        ParticleSystemRenderer partsysrend = psystem.GetComponent<ParticleSystemRenderer>();
        partsysrend.material = PickMaterialOfColor(color);

        psystem.Emit(n);
    }

    Material PickMaterialOfColor(StoneColor color)
    {
        switch (color)
        {
            case StoneColor.Blue:   return material01;//blue
            case StoneColor.Green:  return material02;//green
            case StoneColor.Red:    return material03;//red
            case StoneColor.Yellow: return material04;//yellow
            case StoneColor.Purple: return material05;//purple
            case StoneColor.Orange: return material06;//orange
            default: return null;
        }
    }

}
