/*
 * Runs actions and coroutines queued from any thread on Unity's main thread during Update. One
 * instance survives scene loads, and any later copy destroys itself. Instance is null until the
 * first Awake and after that instance is destroyed.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

public class Dispatch : MonoBehaviour
{
    private static Dispatch m_Instance = null;
    public static Dispatch Instance { get { return m_Instance; } }

    /// <summary>
    /// Shared between threads, so every access holds m_QueueLock.
    /// </summary>
    private Queue<Action> m_ExecQueue = new Queue<Action>();
    private object m_QueueLock = new object();

    public void Awake()
    {
        if(m_Instance == null)
        {
            m_Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if(m_Instance != this)
        {
            Destroy(gameObject);
            return;
        }
    }

    public void OnDestroy()
    {
        if(m_Instance == this)
            m_Instance = null;
    }

    public void Update()
    {
        // To allow for a thread to Dispatch.Instance.Enqueue( ... )
        // everything needs to be run on the main thread
        // apparently.
        lock(m_QueueLock)
        {
            // Actions run while the lock is held. The lock is re-entrant for this thread, so work
            // an action enqueues runs in the same drain, and other threads wait until the drain
            // ends.
            while(m_ExecQueue.Count > 0)
            {
                m_ExecQueue.Dequeue().Invoke();
            }
        }
    }

    public void Enqueue(IEnumerator coro)
    {
        lock(m_QueueLock)
        {
            m_ExecQueue.Enqueue(() =>
            {
                // Deferring StartCoroutine into the queue makes the coroutine start on the main
                // thread.
                StartCoroutine(coro);
            });
        }
    }

    public void Enqueue(Action action)
    {
        lock(m_QueueLock)
        {
            m_ExecQueue.Enqueue(action);
        }
    }
}
