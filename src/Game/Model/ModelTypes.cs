using System;
using UnityEngine;

namespace Game.Model
{
    /// <summary>
    /// Saved model objects that rebuild their links to the definitions after loading.
    /// </summary>
    public interface IDeserializable
    {
        void PostDeserialize(Model model);
    }

    /// <summary>
    /// What a store product shows: name, detail, cost and their images.
    /// </summary>
    public interface ProductContainer
    {
        string ProductName { get; }
        string DetailText { get; }
        string CostText { get; }
        string OriginalCostText { get; }
        string OriginalRewardText { get; }
        Sprite ProductImage { get; }
        Sprite CostImage { get; }
    }

    public interface IAttributeContainer
    {
        int HealthBase { get; }
        float CritBase { get; }
        int AttackPowerBase { get; }
        int HealingPowerBase { get; }
        int HealthBonus { get; }
        float CritBonus { get; }
        int AttackPowerBonus { get; }
        int HealingPowerBonus { get; }
    }

    public interface IUpgradableCard
    {
        bool CanBeLeveledUp { get; }
        int CollectedCards { get; }
        bool HasNextLevel { get; }
        int RequiredCardsForNextLevel { get; }
        int RequiredGoldForNextLevel { get; }
    }

    /// <summary>
    /// A definition that DefinitionDatabase finds by its Identifier.
    /// </summary>
    public interface DefinitionDatabaseIndexable
    {
        int Identifier { get; }
    }

    public interface SpriteProvider
    {
        Sprite SpriteForName(string spriteName);
    }

    /// <summary>
    /// Card rarity. The number is the column of the upgrade and fuse tables in Config.
    /// </summary>
    public enum Quality
    {
        Invalid = -1,
        Common = 0,
        Rare = 1,
        Epic = 2,
        Legendary = 3
    }

    public enum StoreCurrency
    {
        Gold,
        Diamonds,
        Money
    }

    /// <summary>
    /// Why a special offer was given. Signed: clearing GameOfWhales is done with the mask -3.
    /// </summary>
    [Flags]
    public enum StoreOfferReason
    {
        TeamExperience = 1 << 0,
        GameOfWhales = 1 << 1
    }

    public delegate void QuestCompleted(Quest quest);
    public delegate void QuestFailed(Quest quest);
}
