/*
 * Serializable ranges: the bounds are stored in protected fields that both Unity and
 * Newtonsoft.Json serialize, and are exposed read-only as from and to. IntRange adds float scaling
 * and parsing from text.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace Game.Container
{
    [Serializable]
    public class Range<T>
    {
        [SerializeField, JsonProperty]
        protected T _from;
        [SerializeField, JsonProperty]
        protected T _to;
        public T from { get { return this._from; } }
        public T to { get { return this._to; } }
        public Range() { }
        public Range(T from, T to)
        {
            this._from = from;
            this._to = to;
        }
    }


    [Serializable]
    public class IntRange : Range<int>
    {
        public IntRange(int from, int to) : base()
        {
            this._from = from;
            this._to = to;
        }
        public IntRange ScaledCopy(float scale)
        {
            // Each bound is cast back to int, which truncates toward zero: (3, 7) scaled by 1.5
            // gives (4, 10).
            return new IntRange((int)(this.from * scale), (int)(this.to * scale));
        }
        public static IntRange FromString(string str)
        {
            string from = null;
            string to = null;
            // Accepts two unsigned digit runs joined by a dash with optional spaces, such as "5 -
            // 12". With (?m) the pattern may match one line of a longer text; anything else
            // returns null, and from is not checked against to.
            Match m = Regex.Match(str, @"(?m)^([0-9]+)\s*-\s*([0-9]+)$");
            if (m.Success)
            {
                from = m.Groups[1].Value;
                to = m.Groups[2].Value;
            }
            if (from == null || to == null)
                return null;
            return new IntRange(int.Parse(from), int.Parse(to));

        }
    }
}
