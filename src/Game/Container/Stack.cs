/*
 * Array-backed stack whose slot count ptr is public, along with the array. It grows by doubling
 * when full, and can be rewound, reversed or copied without clearing old slots. After the
 * parameterless constructor, Init must be called before Push, because the array is still null.
 */
using System;
using System.Collections.Generic;
namespace Game.Container
{
    [Serializable]
    public class Stack<T>
    {
        public T[] arr;
        public int ptr;
        public int max;
        public Stack()
        {
            this.ptr = -1;
            this.arr = null;
        }
        public Stack(int size)
        {
            this.ptr = 0;
            this.max = size;
            this.arr = new T[size];
        }
        public void Init(int size)
        {
            this.ptr = 0;
            this.max = size;
            this.arr = new T[size];
        }
        /// <summary>
        /// Reads the top item without removing it; PeekOffset(1) gives the one just below.
        /// </summary>
        public T Peek() { return this.arr[this.ptr - 1]; }
        public T PeekOffset(int off) { return this.arr[this.ptr - off - 1]; }
        public void Push(T val)
        {
            // When full, capacity doubles and only the ptr live items are copied over.
            if (this.ptr == this.max)
            {
                this.max *= 2;
                T[] newarr = new T[this.max];
                Array.Copy(this.arr, newarr, this.ptr);
                this.arr = newarr;
            }
            this.arr[this.ptr++] = val;
        }
        public T Pop()
        {
            this.ptr--;
            return this.arr[this.ptr];
        }
        public void Reset()
        {
            this.ptr = 0;
        }
        /// <summary>
        /// Only moves the top, so items past idx stay in the array and can be read with At.
        /// </summary>
        public void ResetTo(int idx)
        {
            this.ptr = idx;
        }
        public int Length()
        {
            return this.ptr;
        }
        public T At(int idx)
        {
            return this.arr[idx];
        }
        public void Reverse()
        {
            int i, j;
            // Only the live items, 0 to ptr-1, are reversed.
            for (i = 0, j = this.ptr - 1; i < j; i++, j--)
            {
                T tmp = this.arr[i];
                this.arr[i] = this.arr[j];
                this.arr[j] = tmp;
            }
        }
        public void CopyFrom(Stack<T> old)
        {
            this.ptr = old.ptr;
            // The target array must already hold at least old.ptr slots.
            Array.Copy(old.arr, this.arr, old.ptr);
        }
    }
}
