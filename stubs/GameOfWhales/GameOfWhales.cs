// Stand-in for the GameOfWhales SDK (global GameOfWhales and SpecialOffer): takes the reports; with no service, no push or offer ever arrives.
using System;
using System.Collections.Generic;

public static class GameOfWhales
{
    public delegate void PushDeliveredHandler(SpecialOffer offer, string campID, string title, string message);
    public delegate void SpecialOfferAppearedHandler(SpecialOffer offer);
    public delegate void SpecialOfferDisappearedHandler(SpecialOffer offer);

    public static event PushDeliveredHandler OnPushDelivered;
    public static event SpecialOfferAppearedHandler OnSpecialOfferAppeared;
    public static event SpecialOfferDisappearedHandler OnSpecialOfferedDisappeared;

    private static string store;
    private static bool pushNotificationsEnabled;

    // An engine reset starts the game as a fresh process does: no listeners, nothing set.
    static GameOfWhales() => UnityEngine.Engine.Resetting += () =>
    {
        OnPushDelivered = null;
        OnSpecialOfferAppeared = null;
        OnSpecialOfferedDisappeared = null;
        store = null;
        pushNotificationsEnabled = false;
    };

    public static string GetCurrentStore()
    {
        return "GooglePlay";
    }

    public static void Init(string store)
    {
        GameOfWhales.store = store;
    }

    public static void RegisterForNotifications()
    {
    }

    public static void SetPushNotificationsEnable(bool enable)
    {
        pushNotificationsEnabled = enable;
    }

    public static void UpdateToken(string token, string provider)
    {
    }

    public static void PushReacted(string camp)
    {
    }

    public static void Profile(Dictionary<string, object> parameters)
    {
    }

    public static void Converting(Dictionary<string, long> resources, string place)
    {
    }

    public static void InAppPurchased(string sku, float price, string currency, string transactionID, string receipt)
    {
    }
}

public class SpecialOffer
{
    public string id;
    public string product;
    public float countFactor;
    public float priceFactor;
    public DateTime activatedAt;
    public DateTime finishedAt;
    public bool redeemable;
}
