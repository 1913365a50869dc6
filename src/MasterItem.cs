/*
 * Holds the shared fields of a master item: display text, identifiers, owned count, character
 * index, rarity and price. It also has a lookup from a character index to a fixed name string.
 */
using UnityEngine;

#pragma warning disable CS0659
#pragma warning disable CS0661

/// <summary>
/// マスターアイテムの基底データクラス
/// </summary>
public class MasterItem
{
    /// <summary>
    /// Later members count on from 0, so N=0, R=1, SR=2 and SSR=3.
    /// </summary>
    public enum Rare
    {
        N = 0,
        R,
        SR,
        SSR,
    }
    public string Name = "defaultItemName";
    public string Text = "defaultText";
    public string TermsOfGet = "defaultTermsOfGet";
    public string UID;
    public string Thumbnail;
    public int Count = 0;
    public int charaID = 0;
    public Rare RareRank = Rare.N;
    public int Price = 0;
    public Time limittime;

    
    /// <summary>
    /// Uses its argument, not charaID; only 0 through 3 map to names, and any other value returns
    /// an empty string.
    /// </summary>
    public string GetCharacterName(int charaid)
    {
        switch (charaid)
        {
            case 0:
                return "Shirotani";
            case 1:
                return "Kurose";
            case 2:
                return "Huha";
            case 3:
                return "Natsuya";
            default:
                return "";
        }
    }
}
