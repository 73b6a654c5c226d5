/*
 * Search node used while building paths. It holds a tile, the direction taken to reach it, an
 * accumulated distance, loop and portal flags, and the ordered trail of breadcrumbs leading to it.
 * Extending a path copies the previous node's trail into a new list, then appends that node
 * itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class PotentialPath
{
    public Tile tile;
    public Vector3 direction;
    public int distance;
    public bool isLooping;
    public readonly bool hasPortal;

    public List<Breadcrumb> breadcrumbs = new();

    public PotentialPath(Tile tile, int distance, Vector3 direction, bool hasPortal)
    {
        this.tile = tile;
        this.direction = direction;
        this.distance = distance;
        this.hasPortal = hasPortal;
    }

    /// <summary>
    /// Only the list is new; the Breadcrumb objects are shared by reference, so changing one's
    /// direction changes it in every trail that holds it.
    /// </summary>
    public void AddBreadcrumb(PotentialPath previousPath, bool moveTileAlongPath = true)
    {
        for (var i = 0; i < previousPath.breadcrumbs.Count; i++)
        {
            breadcrumbs.Add(previousPath.breadcrumbs[i]);
        }

        breadcrumbs.Add(new Breadcrumb(previousPath.tile, previousPath.direction, moveTileAlongPath));
    }

    public class Breadcrumb
    {
        public readonly Tile tile;
        public Vector3 direction;
        public bool moveTileAlongPath;

        /// <summary>
        /// Passing moveTileAlongPath as false marks a crumb that stays in the trail but is not
        /// meant to move along the path.
        /// </summary>
        public Breadcrumb(Tile tile, Vector3 direction, bool moveTileAlongPath = true)
        {
            this.tile = tile;
            this.direction = direction;
            this.moveTileAlongPath = moveTileAlongPath;
        }
    }
}
