/*
 * Data classes for profile items that extend MasterItem. Equipment adds level, experience, enhance
 * and evolve counts, and the items each step needs and produces. Item adds a category from a fixed
 * set.
 */
using UnityEngine;
using SimpleJSON;

#pragma warning disable CS0659
#pragma warning disable CS0661

/// <summary>
/// プロフィール装飾物用データクラス
/// </summary>
public class Equipment : MasterItem
{
    public bool DeleteFlag;

    public int Level;
    public int MaxLevel;
    
    public int Exp;

    public int EnhanceCount;
    public int EvolutionCount;

    public Item[] TermsOfEnhanceItems;
    public Item   EnhancedItem;

    public Item[] TermsOfEvolutionItems;
    public Item   EvolutionItem;
}

/// <summary>
/// プロフィールアイテム用データクラス
/// </summary>
public class Item : MasterItem
{
    public enum CategoryType
    {
        APHealItem,
        BPHealItem,
        PuzzleSupportTicket,
        EnhanceItem,
        ExchangeTicket,
        GachaTicket
    }
    /// <summary>
    /// Defaults to APHealItem, the first member.
    /// </summary>
    public CategoryType Category;
}
