/*
 * Declares a UnityEvent type that carries a BoosterPresenter argument.
 */
using Game.Model;
using Game.Settings;
using UnityEngine;
using UnityEngine.Events;

public class EventBoosterPresenter : UnityEvent<BoosterPresenter>
{
}
