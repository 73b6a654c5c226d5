/*
 * Marks a jigsaw piece with up to four neighbouring pieces and reports whether each assigned
 * neighbour sits within one world unit of it. JigsawPuzzle runs this check on every piece whenever
 * tiles settle. The scene-view spheres show which of the four links have been set.
 */
using UnityEngine;

public class JigsawPiece : MonoBehaviour
{
    public JigsawPiece Forward;
    public JigsawPiece Back;
    public JigsawPiece Left;
    public JigsawPiece Right;
    
    /// <summary>
    /// Returns false if no neighbour is set at all, or if any set neighbour is more than 1 unit
    /// away. Unset sides are ignored. For example, a Forward piece 1.2 units away fails even when
    /// Back and Left touch.
    /// </summary>
    public bool IsPieceConnectedToNeighbours()
    {
        Vector3 thisPosition = transform.position;
        if (Forward == null && Back == null && Left == null && Right == null)
        {
            Debug.LogError("No connections assigned to jigsaw piece!", gameObject);
            return false;
        }

        if (Forward != null && Vector3.Distance(thisPosition, Forward.transform.position) > 1)
            return false;
        
        if (Back != null && Vector3.Distance(thisPosition, Back.transform.position) > 1)
            return false;
        
        if (Left != null && Vector3.Distance(thisPosition, Left.transform.position) > 1)
            return false;
        
        if (Right != null && Vector3.Distance(thisPosition, Right.transform.position) > 1)
            return false;

        return true;
    }

    public enum Direction
    {
        Forward,
        Back,
        Left,
        Right
    }

    /// <summary>
    /// Draws a small sphere half a unit out on each side along the piece's own axes. A sphere is
    /// green where that neighbour is assigned and red where it is not.
    /// </summary>
    private void OnDrawGizmos()
    {
        Transform t = transform;
        Vector3 position = t.position;
        Vector3 forward = t.forward;
        Vector3 right = t.right;

        Gizmos.color = Forward == null ? Color.red : Color.green;
        Gizmos.DrawSphere(position + forward * 0.5f, 0.125f);
        
        Gizmos.color = Back == null ? Color.red : Color.green;
        Gizmos.DrawSphere(position - forward * 0.5f, 0.125f);
        
        Gizmos.color = Left == null ? Color.red : Color.green;
        Gizmos.DrawSphere(position - right * 0.5f, 0.125f);
        
        Gizmos.color = Right == null ? Color.red : Color.green;
        Gizmos.DrawSphere(position + right * 0.5f, 0.125f);
    }
}
