/*
 * Property attribute holding a Type for an editor property drawer to read.
 */
using UnityEngine;
using System;

public class BitMaskAttribute : PropertyAttribute
{
    public Type propType;
    public BitMaskAttribute(Type type)
    {
        propType = type;
    }
}
