/*
 * Collects stone removals and runs them as one timed batch on a coroutine. EnqueueRemove queues
 * entries. On each Update, if entries are waiting and no batch is running, SortSequence picks a
 * sorter, moves the sorted result into sortedSequence and empties the queue. ExecSequence then
 * removes the stones one by one, waiting for each entry's delay. Removals enqueued while a batch
 * runs wait for the next batch.
 */
using Game;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class StoneRemover
{
    protected Coroutine coExecRemove = null;

    protected StoneRemoveSequence removeSequence = new StoneRemoveSequence();
    protected StoneRemoveSequence sortedSequence = new StoneRemoveSequence();

    // placeholder point for custom sorters
    protected List<IStoneRemoveSorter> sorters = new List<IStoneRemoveSorter>();
    protected DefaultStoneRemoveSorter defaultSorter = new DefaultStoneRemoveSorter();


    //--------------------
    public StoneRemover() {
    }

    public void Update(MonoBehaviour attachCoroutine) {
        if (attachCoroutine && removeSequence.Count != 0 && coExecRemove == null) {
            SortSequence();
            coExecRemove = attachCoroutine.StartCoroutine(ExecSequence());

            removeSequence.Clear();
        }
    }

    public void EnqueueRemove(StoneRemoval removal){
        if (removal == null || !removal.IsValid()) {
            return;
        }

        removeSequence.Add(new StoneRemoveSeqEntry(removal));
    }

    /// <summary>
    /// Null and duplicate sorters are ignored. The list is emptied after each batch, so sorters
    /// must be added again for every batch.
    /// </summary>
    public void AddSorter(IStoneRemoveSorter sorter){
        if (sorter == null) {
            return;
        }
        if (sorters.Contains(sorter)) {
            return;
        }
        sorters.Add(sorter);
    }
        
    //--------------------
    protected void SortSequence() {
        sortedSequence.Clear();

        IStoneRemoveSorter mainSorter = GetMainSorter();
        if (mainSorter == null) {
            mainSorter = defaultSorter;
        }

        // If the chosen sorter returns null, the unsorted queue is used. It is copied before the
        // Clear below because res may be removeSequence itself.
        StoneRemoveSequence res = mainSorter.Sort(removeSequence);
        if (res == null) {
            res = removeSequence;
        }
        sortedSequence.AddRange(res);

        removeSequence.Clear();
        sorters.Clear();
    }

    protected IEnumerator ExecSequence() {
        foreach (StoneRemoveSeqEntry entry in sortedSequence) {
            if (!entry.IsValid()) {
                continue;
            }
            if (entry.Delay > 0.0f) {
                yield return new WaitForSeconds(entry.Delay);
            }
            entry.Stone.ExecRemove(entry.Flags);
        }

        // A sequence without waits ends inside StartCoroutine, before Update stores the coroutine;
        // one frame more lets the reset below come after it.
        yield return null;
        coExecRemove = null;
    }

    protected IStoneRemoveSorter GetMainSorter() {
        // Starting at -1 means a sorter with negative priority is never chosen. On equal
        // priorities the first one added wins, because the comparison is strict.
        int maxPriority = -1;
        IStoneRemoveSorter res = null;
        foreach (IStoneRemoveSorter sorter in sorters) {
            if (sorter.Priority > maxPriority) {
                maxPriority = sorter.Priority;
                res = sorter;
            }
        }
        return res;
    }
}
