/*
 * Resize extensions for List: they truncate, or they pad to sz with one given value or with new
 * instances.
 */
using System.Linq;
using System.Collections.Generic;
public static class ListExtra
{
    public static void Resize<T>(this List<T> list, int sz, T c){
        int cur = list.Count;
        if(sz < cur)
            list.RemoveRange(sz, cur - sz);
        else if(sz > cur) {
            if(sz > list.Capacity)//this bit is purely an optimization, to avoid multiple automatic capacity changes.
              list.Capacity = sz;
            list.AddRange(Enumerable.Repeat(c, sz - cur));
        }
    }
    public static void Resize<T>(this List<T> list, int sz) where T : new(){
        // Shrinking goes through the filler overload, where the default value is never added;
        // growing adds a separate new T for each slot.
        if(sz < list.Count)
            Resize(list, sz, default(T));
        while(list.Count < sz)
            list.Add(new T());
    }
}
