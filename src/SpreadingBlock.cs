/*
 * Sets up a block on enable: records it as parent, plays the egg-break sound, and gives it the
 * falling, Destroyed and Block flags.
 */
using System;
using UnityEngine;

public class SpreadingBlock : SpecialBlock
{
    void OnEnable()
    {
        Block block = gameObject.GetComponent<Block>();
        parent = new WeakReference(block);
        GameManager.Sound.Play(Sound.Game_BoxBreak_Egg, true);

        block.Flags = 
            BOFlags.CanFall
            | BOFlags.Destroyed
            | BOFlags.Block;
    }

    public override void Triggered()
    {
    }
    
    public override void UpdateAssets()
    {
    }
}
