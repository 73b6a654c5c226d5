/*
 * Maps an index to one of the assigned bespoke tiles or bespoke immovable tiles. Any index not
 * listed in the switches returns null.
 */
using UnityEngine;

public class BespokeTileInstantiator : MonoBehaviour
{
    [Header("bespoke tiles")]
    public Tile bespokeTile1;
    public Tile bespokeTile2;
    public Tile bespokeTile3;
    public Tile bespokeTile4;
    public Tile bespokeTile5;
    public Tile bespokeTile6;
    
    [Header("bespoke immovable tiles")]
    public ImmovableTile bespokeImmovableTile1;
    public ImmovableTile bespokeImmovableTile2;
    public ImmovableTile bespokeImmovableTile3;
    public ImmovableTile bespokeImmovableTile4;

    public Tile GetBespokeTile(int index)
    {
        Tile bespokeTile = null;

        // Cases compare index minus one. Index 7 gives case 6 and bespokeTile1, index 24 gives
        // case 23 and bespokeTile6, and index 1 returns null.
        switch (index-1)
        {
            case 6:
                bespokeTile = bespokeTile1;
                break;
            case 7:
                bespokeTile = bespokeTile2;
                break;
            case 14:
                bespokeTile = bespokeTile3;
                break;
            case 15:
                bespokeTile = bespokeTile4;
                break;
            case 22:
                bespokeTile = bespokeTile5;
                break;
            case 23:
                bespokeTile = bespokeTile6;
                break;
        }

        return bespokeTile;
    }
    
    public ImmovableTile GetBespokeImmovableTile(int index)
    {
        ImmovableTile bespokeImmovableTile = null;

        // Same shift here: index 32 gives bespokeImmovableTile1, and index 56 gives
        // bespokeImmovableTile4.
        switch (index-1)
        {
            case 31:
                bespokeImmovableTile = bespokeImmovableTile1;
                break;
            case 39:
                bespokeImmovableTile = bespokeImmovableTile2;
                break;
            case 47:
                bespokeImmovableTile = bespokeImmovableTile3;
                break;
            case 55:
                bespokeImmovableTile = bespokeImmovableTile4;
                break;
        }

        return bespokeImmovableTile;
    }
}
