/*
 * Draws a path as one or more pooled LineRenderers. UpdateLineRenderer splits the path's positions
 * into runs wherever neighbouring points are far apart, extends each run's ends outward, lifts
 * every point by positionOffset and hands each run to an inactive renderer from the pool. An
 * active renderer counts as taken, and ones taken earlier stay taken until ClearLineRenderers
 * fades them to zero width and deactivates them, which returns them to the pool. The pool starts
 * as poolSize copies of BaseLineRendererObject under a new parent object and grows by one whenever
 * every renderer is busy. The first Awake sets Instance; any later one logs an error and builds no
 * pool.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using UnityEngine;

public class LineRendererManager : MonoBehaviour {
    public static LineRendererManager Instance;

    public LineRenderer BaseLineRendererObject;
    public float fadeOutTime = 0.25f;
    public Vector3 positionOffset = Vector3.up * 0.2f;

    private List<LineRenderer> lineRendererPool = new List<LineRenderer>();
    /// <summary>
    /// Holds the renderers whose fade is running. ClearLineRenderers adds to it and
    /// FadeOutLineRenderer removes from it once the fade is done.
    /// </summary>
    private HashSet<LineRenderer> fadingLineRenderers = new HashSet<LineRenderer>();
    /// <summary>
    /// Awake replaces this with the prefab's widthMultiplier. Both reuse and the end of a fade
    /// reset renderers to this width.
    /// </summary>
    private float lineRendererDefaultWidth = 0.25f;

    private const int poolSize = 10;

    private void Awake() {
        if (Instance != null) {
            Debug.LogError("there are multiple LineRendererManager components in the scene, this is not supported.");
            return;
        }
        Instance = this;

        var lrPoolGameObject = new GameObject("Player Line Renderer Pool");
        for (int i = 0; i < poolSize; i++) {
            LineRenderer lineRenderer = Instantiate(BaseLineRendererObject, Vector3.zero, Quaternion.identity, lrPoolGameObject.transform);
            lineRenderer.gameObject.SetActive(false);
            lineRendererPool.Add(lineRenderer);
        }

        lineRendererDefaultWidth = BaseLineRendererObject.widthMultiplier;
    }

    public void UpdateLineRenderer(PathManager.PathObject pathObject) {
        // The test counts path, not pathPositions. A path under two entries draws nothing and
        // leaves any renderers already shown as they are.
        if (pathObject.path.Count < 2) {
            return;
        }

        List<List<Vector3>> positionArrays = GatherPositionArrays(pathObject);
        SetLineRenderers(pathObject, positionArrays);
    }

    /// <summary>
    /// Starts a new run when a point is more than one unit from the point before it. For example,
    /// points at x = 0, 1, 2, 5, 6 give the runs [0,1,2] and [5,6]. The test only applies from
    /// index 2, so a jump between the first two points stays inside the first run. With no
    /// positions, the result is one empty run.
    /// </summary>
    public static List<List<Vector3>> GatherPositionArrays(PathManager.PathObject pathObject) {
        List<List<Vector3>> positionArrays = new List<List<Vector3>>();

        positionArrays.Add(new List<Vector3>());
        for (int i = 0; i < pathObject.pathPositions.Count; i++) {
            if (i > 1 && Vector3.Distance(pathObject.pathPositions[i], pathObject.pathPositions[i - 1]) > 1) {
                positionArrays.Add(new List<Vector3>());
            }
            positionArrays[positionArrays.Count - 1].Add(pathObject.pathPositions[i]);
        }

        return positionArrays;
    }

    private void SetLineRenderers(PathManager.PathObject pathObject, List<List<Vector3>> positionArrays) {
        for (int i = 0; i < positionArrays.Count; i++) {
            List<Vector3> positionArray = positionArrays[i];
            // Ends are added before the offset is applied, so the added points are lifted too.
            AddPointsToArrayExtremities(pathObject, positionArray, i, positionArrays.Count);

            for (int j = 0; j < positionArray.Count; j++) {
                positionArray[j] += positionOffset;
            }

            var lr = GetPooledLineRenderer();
            lr.loop = (pathObject.pathCompleteState == PathManager.PathObject.PathCompleteState.PathLooping);
            lr.positionCount = positionArray.Count;
            lr.SetPositions(positionArray.ToArray());
        }
    }

    /// <summary>
    /// Adds a point before the run's first point and after its last one, each continuing the end
    /// segment outward. The distance is 10 units at the path's outer ends (the start of the first
    /// run and the end of the last run), 0.25 at a blocked end, and 0 at inner ends, which repeats
    /// the end point. For example, a first run starting (0,0,0), (1,0,0) gains (-10,0,0) in front.
    /// Looping paths and runs shorter than two points are left unchanged.
    /// </summary>
    private void AddPointsToArrayExtremities(PathManager.PathObject pathObject, List<Vector3> positionArray, int tileArrayIdx, int tileArrayCount) {
        if (pathObject.pathCompleteState == PathManager.PathObject.PathCompleteState.PathLooping || positionArray.Count < 2) {
            return;
        }

        float distance = 0;
        if (tileArrayIdx == 0) {
            distance = 10;
        }
        // A blocked end replaces the 10 units, so the line stops just past the blocked tile.
        if (pathObject.pathCompleteState == PathManager.PathObject.PathCompleteState.PathBlocked) {
            if (pathObject.blockedPathTarget == PathManager.PathObject.BlockedPathTarget.Start ||
                pathObject.blockedPathTarget == PathManager.PathObject.BlockedPathTarget.Both) {
                distance = 0.25f;
            }
        }
        positionArray.Insert(0, positionArray[0] + (positionArray[0] - positionArray[1]).normalized * distance);

        distance = 0;
        if (tileArrayIdx == tileArrayCount - 1) {
            distance = 10;
        }
        if (pathObject.pathCompleteState == PathManager.PathObject.PathCompleteState.PathBlocked) {
            if (pathObject.blockedPathTarget == PathManager.PathObject.BlockedPathTarget.End ||
                pathObject.blockedPathTarget == PathManager.PathObject.BlockedPathTarget.Both) {
                distance = 0.25f;
            }
        }
        // Index Count-1 still means the run's last point, because the earlier insert went at the
        // front.
        positionArray.Add(positionArray[positionArray.Count - 1] + (positionArray[positionArray.Count - 1] - positionArray[positionArray.Count - 2]).normalized * distance);
    }

    private List<Vector3> ConvertToPositionArray(List<Tile> tiles) {
        // Keeps the tiles' order and maps each one to its world position.
        return tiles.Select(t => t.transform.position).ToList();
    }

    public void ClearLineRenderers() {
        foreach (var lineRenderer in lineRendererPool) {
            if (lineRenderer.gameObject.activeInHierarchy && fadingLineRenderers.Add(lineRenderer)) {
                // Renderers stay active while they fade, so they remain reserved until
                // FadeOutLineRenderer deactivates them. One already fading gets no second fade.
                StartCoroutine(FadeOutLineRenderer(lineRenderer));
            }
        }
    }

    /// <summary>
    /// Shrinks the width linearly from the default to zero over fadeOutTime, with one step per
    /// frame. Lerp clamps its fraction, so the last step reaches exactly 0. The renderer is then
    /// deactivated, its width restored and its positions emptied, so it can be handed out again.
    /// </summary>
    private IEnumerator FadeOutLineRenderer(LineRenderer lineRenderer) {
        float time = 0;
        while (time < fadeOutTime) {
            time += Time.deltaTime;
            lineRenderer.widthMultiplier = Mathf.Lerp(lineRendererDefaultWidth, 0, time / fadeOutTime);
            yield return new WaitForEndOfFrame();
        }

        lineRenderer.gameObject.SetActive(false);
        lineRenderer.widthMultiplier = lineRendererDefaultWidth;
        lineRenderer.positionCount = 0;
        fadingLineRenderers.Remove(lineRenderer);
        yield return null;
    }

    /// <summary>
    /// Returns the first inactive renderer after resetting its width and activating it. When all
    /// are active, one is added and the method calls itself again; that second call finds the new
    /// inactive renderer and stops.
    /// </summary>
    private LineRenderer GetPooledLineRenderer() {
        for (int i = 0; i < lineRendererPool.Count; i++) {
            if (!lineRendererPool[i].gameObject.activeInHierarchy) {
                lineRendererPool[i].widthMultiplier = lineRendererDefaultWidth;
                lineRendererPool[i].gameObject.SetActive(true);
                return lineRendererPool[i];
            }
        }
        // if there are no free line renderers add a new one to the pool
        AddLineRendererToPool();

        // return the result of this function again, which will now find the new line renderer and return it
        return GetPooledLineRenderer();
    }

    private void AddLineRendererToPool() {
        // Parenting to the first pool entry's parent keeps new renderers under the pool object
        // made in Awake.
        LineRenderer newLineRenderer = Instantiate(BaseLineRendererObject, Vector3.zero, Quaternion.identity, lineRendererPool[0].transform.parent);
        newLineRenderer.gameObject.SetActive(false);
        lineRendererPool.Add(newLineRenderer);
    }
}
