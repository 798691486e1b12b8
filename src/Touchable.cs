/*
 * A Text subclass adding no members, so it behaves exactly as Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class Touchable : Text
{
}
