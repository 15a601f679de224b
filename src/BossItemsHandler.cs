/*
 * Looks up objects attached to a boss by string id. Find returns the first match, so a missing id
 * gives a null item.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossItemsHandler : MonoBehaviour
{

    [System.Serializable]
    public struct Item
    {
        public string id;
        public GameObject item;
    }

    public List<Item> items;

    public bool HasItem( string id )
    {
        return items.Exists( x => x.id.Equals( id ) );
    }

    public GameObject GetItem( string id )
    {
        return items.Find( x => x.id.Equals( id ) ).item;
    }

}
