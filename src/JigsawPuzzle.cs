/*
 * Watches jigsaw pieces placed on grid tiles and drives its trigger when they line up. On start it
 * parents each piece to the tile whose initial coordinates match its entry, and puts a copy on
 * that tile's ghost tile. Each time the tile manager reports the tiles as settled, it checks every
 * piece's neighbours. If any piece is out of place it sends 0. If all are in place it shrinks the
 * pieces and copies into the ground, sends 1, and ignores every later settle report.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class JigsawPuzzle : Trigger
{
    
    public List<JigsawPieceListElement> _jigsawPieces = new List<JigsawPieceListElement>();
    private Tile _thisTile;
    private bool _puzzleCompleted;

    private void Start()
    {
        _thisTile = GetComponent<Tile>();
        // Ghost tiles and tiles not registered with the tile manager return before subscribing.
        // Only live tiles ever check the puzzle or attach pieces.
        if (_thisTile.isGhostTile || !TileManager.Instance.allTiles.Contains(_thisTile))
            return;
        
        TileManager.Instance.CheckTilesAreSettled += CheckIfJigsawPuzzleComplete;

        Invoke("AttachJigsawPiecesToTiles", 0.05f);
    }

    private void AttachJigsawPiecesToTiles()
    {
        foreach (var piece in _jigsawPieces)
        {
            if (piece.jigsawPiece == null)
                continue;
            
            Transform piecesTransform = piece.jigsawPiece.transform;

            // Each piece goes to the first tile whose initial coordinates equal the entry's
            // gridCoordinates. If no tile matches, or the match is a ghost tile, the piece stays
            // where it is and gets no copy.
            Tile tile = TileManager.Instance.allTiles.FirstOrDefault(tiles => tiles.initialCoordinates == piece.gridCoordinates);
            if (tile == null || tile.isGhostTile)
                continue;
            
            //Modify actual piece
            piecesTransform.SetParent(tile.transform);
            piecesTransform.localPosition = Vector3.zero;
            
            //instantiate clones
            GameObject jp = Instantiate(piece.jigsawPiece.gameObject, tile.ghostTile.transform);
            Destroy(jp.GetComponent<JigsawPiece>()); // remove this component
            jp.transform.localPosition = piecesTransform.localPosition;
            jp.transform.localRotation = piecesTransform.localRotation;

            // Kept so that completion can shrink the copy together with its piece.
            piece.cloneJigsawPiece = jp;
        }
    }

    private void OnDestroy()
    {
        TileManager.Instance.CheckTilesAreSettled -= CheckIfJigsawPuzzleComplete;
    }

    void CheckIfJigsawPuzzleComplete(bool settled)
    {
        // Reports where tiles are not settled do nothing. The _puzzleCompleted flag makes the
        // success branch run at most once.
        if (!settled || _puzzleCompleted)
            return;
        
        foreach (JigsawPieceListElement jigsawPiece in _jigsawPieces)
        {
            if (jigsawPiece.jigsawPiece != null && !jigsawPiece.jigsawPiece.IsPieceConnectedToNeighbours())
            {
                // The first piece found out of place sends 0 and ends the scan. Entries without a
                // piece count as connected.
                OnTriggerUpdateReceived(0);
                return;
            }
        }

        Debug.Log("<color=cyan>PUZZLE COMPLETED</color>");
        
        // Entries without a piece are skipped, and a piece that got no clone sinks alone. Each piece
        // and clone is reparented to this object so it no longer follows its tile while shrinking.
        foreach (JigsawPieceListElement jigsawPiece in _jigsawPieces)
        {
            if (jigsawPiece.jigsawPiece == null)
                continue;

            Transform pieceTransform = jigsawPiece.jigsawPiece.transform;
            pieceTransform.SetParent(transform);
            if (jigsawPiece.cloneJigsawPiece != null)
                jigsawPiece.cloneJigsawPiece.transform.SetParent(transform);

            IEnumerator lerpRoutine = LerpJigsawPieceIntoGround(jigsawPiece, 0.3f);
            StartCoroutine(lerpRoutine);
        }
        
        // The value is passed straight to OnTriggerUpdateReceived, which forwards it to any
        // connected listener.
        OnTriggerUpdateReceived(1);
        _puzzleCompleted = true;
    }

    /// <summary>
    /// Shrinks the piece and its clone, if it has one, from full size to zero. The last step can
    /// push time/duration past 1, which Vector3.Lerp clamps to zero scale.
    /// </summary>
    IEnumerator LerpJigsawPieceIntoGround(JigsawPieceListElement piece, float duration)
    {
        float time = 0f;
        while (time < duration)
        {
            // With a duration of 0.3 s, after 0.15 s the ratio is 0.5, so both objects are at half
            // scale.
            time += Time.deltaTime;
            piece.jigsawPiece.transform.localScale = Vector3.Lerp(Vector3.one,Vector3.zero,time/duration);
            if (piece.cloneJigsawPiece != null)
                piece.cloneJigsawPiece.transform.localScale = Vector3.Lerp(Vector3.one,Vector3.zero,time/duration);
            // Waits for the end of the frame, so the scale changes once per frame.
            yield return new WaitForEndOfFrame();
        }
    }

    private void OnDrawGizmos()
    {
        // Draws a flat wire box at each piece, blue when triggerValue is above 0.5 and red
        // otherwise. Drawing stops at the first entry without a piece.
        if (_jigsawPieces.Count < 1)
            return;
        
        Gizmos.color = triggerValue > 0.5f ? Color.blue : Color.red;

        foreach (JigsawPieceListElement piece in _jigsawPieces)
        {
            if (piece.jigsawPiece == null)
                return;
            
            Gizmos.DrawWireCube(piece.jigsawPiece.transform.position,new Vector3(1,0.2f,1));
        }
    }
}

/// <summary>
/// Serializable so the inspector can edit the list. Each entry pairs a piece with the grid
/// coordinates of its target tile and holds the copy made at runtime.
/// </summary>
[System.Serializable]
public class JigsawPieceListElement
{
    public JigsawPiece jigsawPiece;
    public Vector2Int gridCoordinates;
    public GameObject cloneJigsawPiece;
}
