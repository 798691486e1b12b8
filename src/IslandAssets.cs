/*
 * Holds sprite references assigned in the Unity inspector, grouped under headers into a background
 * sprite, block and square sprites, and arrays of wall sprites for each side. It has no logic of
 * its own.
 */
using UnityEngine;

public class IslandAssets : MonoBehaviour
{
    [Header("Ingame Sprites")]
    public Sprite BGBottom;

    //Blocks
    [Header("Block Sprites")]
    public Sprite Block1Sprite;
    public Sprite Block2Sprite;
    public Sprite Block3Sprite;
    public Sprite BlockNSprite;
    public Sprite BlockFallSprite;

    //Squares
    [Header("Square Sprites")]
    public Sprite Square0Sprite;
    public Sprite Square1Sprite;

    //Walls
    [Header("Wall Sprites")]
    public Sprite[] WallBottomLevels;
    public Sprite[] WallLeftLevels;
    public Sprite[] WallRightLevels;
    public Sprite[] WallTopLevels;
}
