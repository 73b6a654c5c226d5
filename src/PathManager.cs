/*
 * Keeps one scene-wide record of the current path: its tiles, positions, entry and exit points,
 * and whether it is complete, looping or blocked. It also caches arrays of path points and
 * per-tile movement directions. Callers fill these through the Gather methods and read them back
 * through PathPositions and PathDirections.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Start; later instances log an error and leave it unchanged.
    /// </summary>
    public static PathManager Instance;
    
    public class PathObject
    {
        public enum PathCompleteState
        {
            PathComplete,
            PathLooping,
            PathBlocked
        }
        
        public enum BlockedPathTarget    
        {
            None,
            Start,
            End,
            Both
        }
        
        public List<Tile> path = new List<Tile>();
        public List<Vector3> pathPositions = new List<Vector3>();
        public int startTile = -1;
        public Vector3 entryPoint;
        public Vector3 exitPoint;
        public PathCompleteState pathCompleteState;
        public BlockedPathTarget blockedPathTarget;
    }

    private Vector3[] _pathPositions;
    private Vector3[] _pathDirections;

    public PathObject pathObject = new PathObject();

    private void Start()
    {
        //Singleton setup
        if (Instance != null)
        {
            Debug.LogError( "There already is an instance of PathManager!", this );
            return;
        }
        
        Instance = this;
    }

    /// <summary>
    /// Resets the on-path and teleporting flags on every tile and its ghost before emptying the
    /// list, since afterwards those tiles are no longer reachable through it; only the points array
    /// is nulled, and the directions array is kept.
    /// </summary>
    public void ClearPath()
    {
        foreach (Tile tile in pathObject.path)
        {
            tile.isOnPath = false;
            tile.ghostTile.isOnPath = false;
            tile.isTeleporting = false;
            tile.ghostTile.isTeleporting = false;
        }
        
        pathObject.path.Clear();

        pathObject.blockedPathTarget = PathObject.BlockedPathTarget.None;
        pathObject.pathCompleteState = PathObject.PathCompleteState.PathComplete;

        _pathPositions = null;
    }
    
    public Vector3[] PathPositions() { return _pathPositions; }

    public Vector3[] PathDirections() { return _pathDirections; }

    /// <summary>
    /// Returns -1 only when pathObject is null.
    /// </summary>
    public int GetPathLength() { return pathObject?.path.Count ?? -1; }

    public void GatherPathPoints(List<Vector3> pathPositions)
    {
        _pathPositions = pathPositions.ToArray();
    }

    public void GatherPathDirections(List<Tile> orderedListOfTiles)
    {
        // A null list sets the cached directions to null.
        if (orderedListOfTiles != null)
        {
            var temp = new Vector3[orderedListOfTiles.Count];
            for (int i = 0; i < orderedListOfTiles.Count; i++)
            {
                temp[i] = orderedListOfTiles[i].movementDirection;
            }
            _pathDirections = temp;
        }
        else
            _pathDirections = null;
    }
}
