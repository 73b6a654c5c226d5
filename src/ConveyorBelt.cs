/*
 * Moves spawned objects along a chain of conveyor tiles. Each tile carries an object over a
 * unit-length straight segment or a quarter-circle arc and then hands it to the next tile. A
 * non-ghost tile links itself to the tile in directionToCheckForNeighbour through TileManager, and
 * may spawn an object. When an object leaves a tile with no next conveyor, the object is
 * destroyed. The first conveyor in the chain then retries every 0.25 s until it spawns a
 * replacement. OnDrawGizmos previews the same path with the same AxisLerp and ArcLerp helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class ConveyorBelt : MonoBehaviour
{
    public enum MovementDirection { MoveOnXAxis, RotateAroundYAxis, MoveOnZAxis }
    
    public MovementDirection movementDirection;
    public bool reverseDirection;
    
    [Range(0f, 4f)] 
    [FormerlySerializedAs("offset")] 
    public int rotationOffset;
    [Range(0f, 1f)]
    public float heightOffset = 0.5f;
    
    [FormerlySerializedAs("rotationAxisOffset")] 
    [Space] 
    public Vector3 rotationAxisPoint;
    
    [Space]
    public float movementSpeed = 0.3f;
    public Vector3 directionToCheckForNeighbour = Vector3.forward;
    
    [Space]
    public Vector3 startUpVector;
    public Vector3 endUpVector;
    [Space]
    public Vector3 startFwdVector;
    public Vector3 endFwdVector;
    
    public List<GameObject> prefabsToSpawn = new List<GameObject>();
    [Space]
    [Range(0f, 1f)]
    public float chanceOfSpawningNewObject;

    [HideInInspector]
    public ConveyorBelt nextConveyor;
    [HideInInspector] 
    public ConveyorBelt prevConveyor;
    
    private Tile _thisTile;

    private void Start()
    {
        _thisTile = GetComponent<Tile>();
        
        if (_thisTile.isGhostTile)
            return;

        // Initialization is deferred by 0.125 s through Invoke rather than run in Start.
        Invoke(nameof(InitializeConveyorBelt), 0.125f);
    }

    private void InitializeConveyorBelt()
    {
        var tile = TileManager.Instance.GetTileAtGridPosition(_thisTile.gridPosition + directionToCheckForNeighbour.normalized);
        // With no tile at the neighbour position, this tile neither links nor spawns.
        if (tile == null)
            return;
        
        nextConveyor = tile.GetComponent<ConveyorBelt>();
        
        // If next conveyor exists
        if (nextConveyor != null)
        {
            // Set down its prev conveyor;
            nextConveyor.prevConveyor = this;
        }

        var spawningCoroutine = InstantiateObject(false, chanceOfSpawningNewObject);
        StartCoroutine(spawningCoroutine);
    }

    private IEnumerator InstantiateObject(bool retryIfFailed, float chanceOfSpawning)
    {
        // If we should spawn an object
        if (UnityEngine.Random.Range(0f, 1f) <= chanceOfSpawning)
        {
            // Spawn object
            var currentGameObject = Instantiate(prefabsToSpawn[UnityEngine.Random.Range(0, prefabsToSpawn.Count)]).transform;
            MoveTransform(currentGameObject);
        }
        
        // If we didn't spawn an object, and we're supposed to retry if failed...
        else if (retryIfFailed)
        {
            // Wait a bit, then try again
            yield return new WaitForSeconds(0.25f);
            // Each retry starts a fresh coroutine instead of looping inside this one.
            StartCoroutine(InstantiateObject(true, chanceOfSpawning));
        }
    }

    public void MoveTransform(Transform t)
    {
        // Detaches the object so that setting its world position is not affected by a parent.
        t.SetParent(null);
        
        var moveCoroutine = MoveTransformAlongConveyor(t);
        StartCoroutine(moveCoroutine);
    }

    private IEnumerator MoveTransformAlongConveyor(Transform t)
    {
        var offset = transform.position + Vector3.up * heightOffset;
        var targetPosition = Vector3.zero;
        var time = 0f;

        while (time <= 1f)
        {
            // The last pass can push time slightly past 1. For example, 0.98 + 0.05 gives 1.03.
            // AxisLerp clamps through Vector3.Lerp, but ArcLerp does not.
            time += Time.deltaTime * movementSpeed;

            switch (movementDirection)
            {
                case MovementDirection.MoveOnXAxis:
                    targetPosition = AxisLerp(offset, Vector3.right, time, reverseDirection);
                    break;
                case MovementDirection.RotateAroundYAxis:
                    targetPosition = ArcLerp(offset + rotationAxisPoint, rotationOffset, time, reverseDirection);
                    break;
                case MovementDirection.MoveOnZAxis:
                    targetPosition = AxisLerp(offset, Vector3.forward, time, reverseDirection);
                    break;
            }

            t.position = targetPosition;
            t.LookAt(t.position + Vector3.Lerp(startFwdVector, endFwdVector, time), Vector3.Lerp(startUpVector, endUpVector, time));
            yield return new WaitForEndOfFrame();
        }

        // End of the chain: remove the object and let the chain's first tile produce a new one.
        if (nextConveyor == null)
        {
            Destroy(t.gameObject);
            
            // Move back to the first conveyor, and start a coroutine there that instantiates a new object with 100% chance
            var first = GetFirstConveyorBelt();
            first.StartCoroutine(first.InstantiateObject(true, 1f));
        }
        else
            nextConveyor.MoveTransform(t);
    }

    public ConveyorBelt GetFirstConveyorBelt()
    {
        // Walks the prevConveyor links recursively back to the tile that has none.
        return prevConveyor != null ? prevConveyor.GetFirstConveyorBelt() : this;
    }

    private static Vector3 ArcLerp(Vector3 offset, float rotOffset, float time, bool reverse)
    {
        time = reverse ? 1f - time : time;
        // Maps 0..1 onto a quarter turn at radius 0.5. With rotOffset 0, time 0 gives (0.5, 0, 0)
        // and time 1 gives (0, 0, 0.5).
        time *= 0.5f * Mathf.PI;
        
        var x = (Mathf.Cos(time + rotOffset * 0.5f * Mathf.PI)) * 0.5f;
        var z = (Mathf.Sin(time + rotOffset * 0.5f * Mathf.PI)) * 0.5f;

        return offset + new Vector3(x, 0f, z);
    }

    private static Vector3 AxisLerp(Vector3 offset, Vector3 axis, float time, bool reverse)
    {
        time = reverse ? 1f - time : time;
        
        // A unit segment centred on offset. On the X axis it runs from offset - 0.5 to offset +
        // 0.5, and reverse swaps the two ends.
        return Vector3.Lerp(offset - axis.normalized / 2f, offset + axis.normalized / 2f, time);
    }

    private void OnValidate()
    {
        rotationAxisPoint = new Vector3(Mathf.Clamp(rotationAxisPoint.x, -0.5f, 0.5f), Mathf.Clamp(rotationAxisPoint.y, -0.5f, 0.5f), Mathf.Clamp(rotationAxisPoint.z, -0.5f, 0.5f));
        directionToCheckForNeighbour.Normalize();
    }

    private void OnDrawGizmos()
    {
        var offset = transform.position + Vector3.up * heightOffset;

        // The preview dot loops from 0 to 1 on real time, so it moves in the editor without play
        // mode.
        var time = Mathf.Repeat(Time.realtimeSinceStartup * movementSpeed, 1f);

        switch (movementDirection)
        {
            case MovementDirection.MoveOnXAxis:
                DrawAxisMovement(offset, Vector3.right, time);
                break;
            case MovementDirection.RotateAroundYAxis:
                DrawArcMovement(offset, time);
                break;
            case MovementDirection.MoveOnZAxis:
                DrawAxisMovement(offset, Vector3.forward, time);
                break;
        }

        // A small cube marks the direction in which the neighbour tile is looked up.
        Gizmos.DrawCube(offset + directionToCheckForNeighbour.normalized * 0.75f, Vector3.one * 0.1f);
    }

    private void DrawAxisMovement(Vector3 offset, Vector3 axis, float time)
    {
        Gizmos.DrawLine(AxisLerp(offset, axis, 0f, reverseDirection), AxisLerp(offset, axis, 1f, reverseDirection));
        Gizmos.DrawSphere(AxisLerp(offset, axis, time, reverseDirection), 0.05f);

        var startPos = AxisLerp(offset, axis, 0f, reverseDirection);
        var endPos = AxisLerp(offset, axis, 1f, reverseDirection);

        Gizmos.DrawLine(startPos, startPos + startUpVector.normalized * 0.25f);
        Gizmos.DrawLine(startPos, startPos + startFwdVector.normalized * 0.25f);
        Gizmos.DrawLine(endPos, endPos + endUpVector.normalized * 0.25f);
        Gizmos.DrawLine(endPos, endPos + endFwdVector.normalized * 0.25f);
    }

    private void DrawArcMovement(Vector3 offset, float time)
    {
        var _offset = offset + rotationAxisPoint;

        // Approximates the arc with five chords, i = 1 to 5.
        for (var i = 1f; i < 6f; i++)
        {
            var start = ArcLerp(_offset, rotationOffset, (i - 1f) / 5f, reverseDirection);
            var end = ArcLerp(_offset, rotationOffset, i / 5f, reverseDirection);
            Gizmos.DrawLine(start, end);
        }
        
        var startPos = ArcLerp(_offset, rotationOffset, 0f, reverseDirection);
        var endPos = ArcLerp(_offset, rotationOffset, 1f, reverseDirection);
        
        Gizmos.DrawLine(startPos, startPos + startUpVector.normalized * 0.25f);
        Gizmos.DrawLine(startPos, startPos + startFwdVector.normalized * 0.25f);
        Gizmos.DrawLine(endPos, endPos + endUpVector.normalized * 0.25f);
        Gizmos.DrawLine(endPos, endPos + endFwdVector.normalized * 0.25f);
        
        Gizmos.DrawSphere(ArcLerp(_offset, rotationOffset, time, reverseDirection), 0.05f);
    }
}
