/*
 * Holds the inspector references for one island view: its index, particle systems, tween actions,
 * animation components, sprites, level views, clouds, area label and bridge renderer. The class
 * has no behaviour of its own.
 */
using System;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;

[Serializable]
public class IslandView : MonoBehaviour {

    [Header("Content")]
    public int index;
    public ParticleSystem[] particleSystems;

    public Action[] tweens;

    public AnimationComponent[] animations;

    [Header("Private")]
    public SpriteRenderer sprite;

    public GameObject levelsObject;
    public GameObject clouds;

    public LevelView[] level;
    public Transform island;

    public LocalTextMeshUGUI areaLabel;
    public SpriteRenderer bridgeSpriteRenderer;
}
