/*
 * Chooses a random multiplayer item prefab in two steps: first a tier is rolled from the weights
 * in table, then an item is picked uniformly from that tier's list.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomItemGenerator : MonoBehaviour
{
    /// <summary>
    /// Tier weights, checked in order against a roll from 0 to 99, with each failed tier's weight
    /// taken off the roll.
    /// </summary>
    public int[] table = new int[3] { 60, 30, 20 };
    [Header("Multiplayer items")]
    public List<GameObject> zerothTierItemsMP = new List<GameObject>();
    public List<GameObject> firstTierItemsMP = new List<GameObject>();
    public List<GameObject> secondTierItemsMP = new List<GameObject>();


    /// <summary>
    /// Example: a roll of 75 is above 60, so it becomes 15, which is at most 30, giving tier 1. A
    /// roll of 95 becomes 35 and then 5, giving tier 2. If every check fails, itemTier is still 0.
    /// </summary>
    public GameObject GetRandomMPItem()
    {
        int rnd = Random.Range(0, 100);
        int itemTier = 0;
        if (rnd <= table[0])
        {
            itemTier = 0;
            return GetItemTierMP(itemTier);
        }
        else if (rnd > table[0])
        {
            rnd -= table[0];
        }
        if (rnd <= table[1])
        {
            itemTier = 1;
            return GetItemTierMP(itemTier);
        }
        else if (rnd > table[1])
        {
            rnd -= table[1];
        }
        if (rnd <= table[2])
        {
            itemTier = 2;
            return GetItemTierMP(itemTier);
        }
        return GetItemTierMP(itemTier);
        
    }
    /// <summary>
    /// The chosen tier's list must not be empty, because Random.Range(0, 0) returns 0 and indexing
    /// an empty list throws. Any tier other than 0 to 2 returns null.
    /// </summary>
    private GameObject GetItemTierMP(int itemTier)
    {
        GameObject item = null;
        int itemNum = 0;
        if (itemTier == 0)
        {
            itemNum = Random.Range(0, zerothTierItemsMP.Count);
            item = zerothTierItemsMP[itemNum];
        }
        else if (itemTier == 1)
        {
            itemNum = Random.Range(0, firstTierItemsMP.Count);
            item = firstTierItemsMP[itemNum];
        }
        else if (itemTier == 2)
        {
            itemNum = Random.Range(0, secondTierItemsMP.Count);
            item = secondTierItemsMP[itemNum];
        }       
        return item;
    }
}
