/*
 * Empty MonoBehaviour that declares only a parameterless constructor.
 */
using DG.Tweening;
using Game;
using UnityEngine;

public class TileGravity : MonoBehaviour
{
    public TileGravity()
    {
    }
}
