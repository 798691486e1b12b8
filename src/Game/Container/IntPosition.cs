/*
 * Integer 2D position built on Pair<int, int>, with addition, subtraction and scaling that each
 * return a new instance, plus a tuple-style text form.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
 
namespace Game.Container
{
    [Serializable]
    public class IntPosition : Pair<int, int>
    {
        public static IntPosition Null = new IntPosition(0, 0);
        public static IntPosition Invalid = new IntPosition(-1, -1);
        public IntPosition() : base() { }
        public IntPosition(int t0, int t1) : base(t0, t1) { }
        //IntPosition: defined as a class
        public static IntPosition operator +(IntPosition lhs, IntPosition rhs)
        {
            return new IntPosition(lhs.x + rhs.x, lhs.y + rhs.y);
        }
        public static IntPosition operator -(IntPosition lhs, IntPosition rhs)
        {
            return new IntPosition(lhs.x - rhs.x, lhs.y - rhs.y);
        }
        /// <summary>
        /// Multiplies both parts by the factor, so (2, -3) scaled by 4 gives (8, -12).
        /// </summary>
        public IntPosition Scale(int scale)
        {
            return new IntPosition(this.x * scale, this.y * scale);
        }
        public override string ToString()
        {
            // Prints as "(t0, t1)", for example "(3, 5)".
            return "(" + t0 + ", " + t1 + ")";
        }
    }
}
