/*
 * Describes a single stone removal request and orders a batch of them in time. A StoneRemoval
 * carries the stone, its removal flags and a selection index. StoneRemoveSeqEntry copies it and
 * adds a delay, and StoneRemoveSequence is a plain list of entries. DefaultStoneRemoveSorter
 * returns a sorted copy with the delays filled in, so that groups fire one after another.
 */
using Game;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class StoneRemoval
{
    protected Stone stone;
    protected RMFlags flags;

    protected int selectedIndex;

    //--------------------
    public StoneRemoval(Stone stone, RMFlags flags, int selectedIndex = 0)
    {
        this.stone = stone;
        this.flags = flags;
        this.selectedIndex = selectedIndex;
    }

    public StoneRemoval(StoneRemoval other) : this(other.stone, other.flags, other.selectedIndex) {
    }

    //--------------------
    public Stone Stone{
        get{return stone;}
    }

    public RMFlags Flags{
        get{return flags;}
    }

    public int SelectedIndex{
        get{return selectedIndex;}
    }

    /// <summary>
    /// A removal without a stone is invalid: StoneRemover drops it on enqueue and skips it while
    /// executing.
    /// </summary>
    public bool IsValid(){
        return stone != null;
    }
}

public class StoneRemoveSeqEntry : StoneRemoval {

    protected float delay;

    //--------------------
    public StoneRemoveSeqEntry(StoneRemoval removal, float delay = 0.0f) : base(removal) {
        this.delay = delay;
    }

    public float Delay {
        get {
            return delay;
        }
        set {
            delay = value;
        }
    }
}

public class StoneRemoveSequence : List<StoneRemoveSeqEntry> {

    public StoneRemoveSequence() : base() {
    }
    public StoneRemoveSequence(IEnumerable<StoneRemoveSeqEntry> other) : base(other) {
    }

    public StoneRemoveSequence(int capacity) : base(capacity) {
    }
}

public class DefaultStoneRemoveSorter : IStoneRemoveSorter {

    protected const float SEQ_DELAY = 0.05f;

    //--------------------
    public DefaultStoneRemoveSorter() {
    }

    public int Priority {
        get {
            return 0;
        }
    }

    public StoneRemoveSequence Sort(StoneRemoveSequence seq) {

        if (seq == null) {
            return null;
        }

        // The copy holds the same entry objects, so the delays set below are also visible through
        // seq.
        StoneRemoveSequence res = new StoneRemoveSequence(seq);
        // List.Sort is not stable, so entries that are equal on all three keys may end up in any
        // order.
        res.Sort((StoneRemoveSeqEntry a, StoneRemoveSeqEntry b) => {
            int cmp;
            // group executions by their relative position from the original selected tile
            cmp = a.SelectedIndex - b.SelectedIndex;
            if (cmp != 0) {
                return cmp;
            }

            // group by Triggered flag
            cmp = RMFlagsOrder(a.Flags) - RMFlagsOrder(b.Flags);
            if (cmp != 0) {
                return cmp;
            }

            // group by special flag
            cmp = StoneSpecialOrder(a.Stone.Flags) - StoneSpecialOrder(b.Stone.Flags);
            if (cmp != 0) {
                return cmp;
            }

            return 0;
        });

        // Only the first entry of each higher SelectedIndex group gets SEQ_DELAY. For example,
        // indices 0,0,1,1,3 get delays 0,0,0.05,0,0.05. Entries at index 0 or below never wait.
        int curSelIndex = 0;
        foreach (StoneRemoveSeqEntry entry in res) {
            float delay = 0.0f;
            if (entry.SelectedIndex > curSelIndex) {
                curSelIndex = entry.SelectedIndex;
                delay += SEQ_DELAY;
            }
            entry.Delay = delay;
        }

        return res;
    }


    //--------------------
    protected static int RMFlagsOrder(RMFlags flags) {
        return (flags & (RMFlags.Immediately | RMFlags.Selected)) != 0 ? 0 : 1;
    }

    protected static int StoneSelectedOrder(BOFlags1 flags1) {
        return (flags1 & BOFlags1.SelectedByTouch) != 0 ? 0 : 1;
    }

    protected static int StoneSpecialOrder(BOFlags flags) {
        return (flags & BOFlags.Special) != 0 ? 0 : 1;
    }
}
