/*
 * When a path steps onto this tile, it hands back the tile beyond its partner portal instead of
 * itself. Partners are matched by identifier, a_1 with a_2 and b_1 with b_2. They are found on
 * first use and linked both ways. Both portals then record the tile the path came from and the
 * tile it continues to. If the partner is at the grid limit, the portal returns itself.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class PortalTile : Tile
{
    public enum PortalIdentifier
    {
        portal_a_1,
        portal_a_2,
        portal_b_1,
        portal_b_2
    }

    public PortalIdentifier portalIdentifier;
    public PortalTile connectedPortal;
    public Tile previousTileOnPath;
    public Tile nextTileOnPath;
    
    private PortalTile FindConnectedPortal()
    {
        Debug.Log("setting up connected portals...");
        
        PortalTile returnConnectedPortal = null;
        
        // Ghost portals are skipped; if several portals match, the last one found wins.
        PortalTile[] portalTiles = FindObjectsOfType<PortalTile>();
        foreach (PortalTile potentialPortal in portalTiles)
        {
            if (potentialPortal.isGhostTile) continue;
            switch (portalIdentifier)
            {
                case PortalIdentifier.portal_a_1:
                    if (potentialPortal.portalIdentifier == PortalIdentifier.portal_a_2) returnConnectedPortal = potentialPortal;
                    break;
                case PortalIdentifier.portal_a_2:
                    if (potentialPortal.portalIdentifier == PortalIdentifier.portal_a_1) returnConnectedPortal = potentialPortal;
                    break;
                case PortalIdentifier.portal_b_1:
                    if (potentialPortal.portalIdentifier == PortalIdentifier.portal_b_2) returnConnectedPortal = potentialPortal;
                    break;
                case PortalIdentifier.portal_b_2:
                    if (potentialPortal.portalIdentifier == PortalIdentifier.portal_b_1) returnConnectedPortal = potentialPortal;
                    break;
                default:
                    continue;
            }
        }

        return returnConnectedPortal;
    }

    private Tile ReturnTileToAdd_ThroughPortal(Tile previousTile, Vector3 direction)
    {
        // This runs on the partner, so the step is taken from the partner's grid position. Moving
        // (1,0,0) into a partner at (5,0,7) yields the tile at (6,0,7).
        return TileManager.Instance.GetTileAtGridPosition(gridPosition + direction);
    }

    public override void CheckIfGridLimit(Camera cam, float padding)
    {
        // Passes half the padding to the base, which halves it again, so portals use a quarter of
        // the padding as their viewport margin.
        base.CheckIfGridLimit(cam, padding * 0.5f);
    }
    
    /// <summary>
    /// Entering a portal yields the tile one step past the connected portal in the same direction.
    /// Both portals record the same previous and next tile. With no partner in the scene it yields
    /// null.
    /// </summary>
    protected override Tile ReturnTileToAdd(Tile previousTile, Vector3 direction)
    {
        // Cleared first, so a failed lookup leaves no stale path links.
        nextTileOnPath = previousTileOnPath = null;
        
        if (connectedPortal == null)
        {
            connectedPortal = FindConnectedPortal();
            if (connectedPortal == null) return null;
            connectedPortal.connectedPortal = this;
        }
        
        // Copies the partner's limit flag, so a partner at the screen or grid edge makes this
        // portal end the path.
        isGridLimit = connectedPortal.isGridLimit;
        if (isGridLimit == true) return this;

        Tile tileToAdd = connectedPortal.ReturnTileToAdd_ThroughPortal(previousTile, direction);

        if (tileToAdd != null)
        {
            connectedPortal.previousTileOnPath = previousTileOnPath = previousTile;
            connectedPortal.nextTileOnPath = nextTileOnPath = tileToAdd;
        }
        else Debug.Log("connected portal has returned a null tile", this);


        if (nextTileOnPath is null) Debug.LogError("Portal is returning a null tile");
        return nextTileOnPath;
    }
}
