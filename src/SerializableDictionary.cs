/*
 * Dictionary that Unity can serialize: before serialization the entries are copied into parallel
 * keys and vals lists, and after deserialization the dictionary is rebuilt from them. The
 * constructor that takes SerializationInfo passes .NET serialization data on to the base
 * Dictionary.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
[Serializable]
public class SerializableDictionary<TKey, TVal> : Dictionary<TKey, TVal>, ISerializationCallbackReceiver
{
    [SerializeField]
    private List<TKey> keys = new List<TKey>();
    [SerializeField]
    private List<TVal> vals = new List<TVal>();
    public SerializableDictionary() : base() {}
    public SerializableDictionary( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}


    public void OnBeforeSerialize()
    {
        keys.Clear();
        vals.Clear();
        foreach (KeyValuePair<TKey, TVal> pair in this)
        {
            keys.Add(pair.Key);
            vals.Add(pair.Value);
        }
        if(keys.Count != vals.Count)
        {
            throw InconsistencyException(); //this does not care about handling
        }
    }
    public void OnAfterDeserialize()
    {
        // Clears first, so entries from before deserialization do not mix with the loaded ones.
        this.Clear();

        if(keys.Count != vals.Count)
        {
            throw InconsistencyException(); //this does not care about handling
        }

        for(int i = 0; i < keys.Count; ++i)
        {
            // Add throws on a duplicate key in the saved lists.
            this.Add(keys[i], vals[i]);
        }
    }
    /// <summary>
    /// Logs the current stack trace as an error and returns the exception without throwing it, so
    /// the caller must throw it.
    /// </summary>
    static Exception InconsistencyException()
    {
        Exception e = new Exception("Key and Value counts do not match.");
        var stackTrace = new System.Diagnostics.StackTrace();
        Debug.LogError(string.Format("InconsistencyException: {0}", stackTrace));
        return e;
    }
}
