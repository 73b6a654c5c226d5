/*
 * An immovable tile whose obstacle visual keeps turning toward a target. After 0.1 s it subscribes
 * to TileManager's settle callback, targets the first PlayerTile and hides the obstacle. Every
 * settle hides it again, and VisualizeObstacle shows it and retargets.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class WizardObstacleImmovableTile : ImmovableTile {

    private static readonly int VisibleAnimatorParam = Animator.StringToHash("Visible");
    
    public Transform obstacleVisualTransform;
    public Animator animator;

    private Transform _transformToLookAt;
    
    public override IEnumerator Start() {
        yield return new WaitForSeconds(0.1f);
        
        TileManager.Instance.CheckTilesAreSettled += OnTilesAreSettled;

        // Always look at player 
        _transformToLookAt = TileManager.Instance.allTiles.FirstOrDefault(tile => tile.GetType() == typeof(PlayerTile))?.tileTransform;
        
        OnTilesAreSettled(true);
        
        // The base Start runs only after this setup finishes.
        yield return base.Start();
    }

    private void OnTilesAreSettled(bool settled) {
        if (!settled) return;

        var tileManager = TileManager.Instance;
        var closestTile = tileManager.GetTileClosestToPosition(transform.position);
        
        HideObstacle();
    }

    private void Update() {
        if (_transformToLookAt != null) {
            // The look point moves from one unit ahead toward the target by a deltaTime fraction,
            // so the visual turns gradually.
            obstacleVisualTransform.LookAt(Vector3.Lerp(obstacleVisualTransform.position + obstacleVisualTransform.forward, _transformToLookAt.position, Time.deltaTime));
        }
    }

    public void VisualizeObstacle(Transform transformToFace) {
        animator.SetBool(VisibleAnimatorParam, true);
        _transformToLookAt = transformToFace;
    }

    private void HideObstacle() {
        animator.SetBool(VisibleAnimatorParam, false);
    }
}
