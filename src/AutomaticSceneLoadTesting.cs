/*
 * Load test that survives scene loads and walks every scene in a build profile. It first loads the
 * loose scene references, pausing waitTime after each one. It then loads each chapter's scenes in
 * order, waiting for loading to finish and pausing between scenes, but not after a chapter's last
 * scene. The whole pass repeats numberOfFullPlaythroughsToComplete times, with progress logged.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class AutomaticSceneLoadTesting : MonoBehaviour
{
    public BuildProfileScriptableObject buildProfile;
    [Range(2,600)]
    public int waitTime = 60;
    [Range(1,10)]
    public int numberOfFullPlaythroughsToComplete = 5;
    private int _numberOfFullPlaythroughsCompleted = 0;

    private void Start()
    {
        // Keeps the coroutine running across the scene loads it triggers.
        DontDestroyOnLoad(gameObject);
        
        var coroutine = LoadAllScenesSequentially();
        StartCoroutine(coroutine);
    }

    private IEnumerator LoadAllScenesSequentially()
    {
	    // Counts the top-level scenes plus all chapter scenes; the total is only logged.
	    var allScenesCount = buildProfile.sceneReferences.Count + buildProfile.chapters.Sum(t => t.sceneReferences.Count);
	    Debug.Log($"There are {allScenesCount} scenes to check.");

	    for (var cycle = 0; cycle < numberOfFullPlaythroughsToComplete; cycle++)
	    {
		    // These loads are not polled with IsLoading; only the fixed wait follows each one.
		    for (var i = 0; i < buildProfile.sceneReferences.Count; i++)
		    {
			    Debug.Log($"Loading scenes from Scene References...");
			    
			    var scene = buildProfile.sceneReferences[i];
			    Debug.Log($"Loading {scene.ScenePath}...");
			    LevelManager.Instance.LoadScene(scene, true);

			    Debug.Log($"Wait for {waitTime} seconds...");
			    yield return new WaitForSeconds(waitTime);
		    }
		    
		    Debug.Log($"Start loading chapters...");

		    for (var i = 0; i < buildProfile.chapters.Count; i++)
		    {
			    Debug.Log($"Loading scenes from {buildProfile.chapters[i].name}...");
			    
			    for (var j = 0; j < buildProfile.chapters[i].sceneReferences.Count; j++)
			    {
				    var subScene = buildProfile.chapters[i].sceneReferences[j];
				    Debug.Log($"Loading {subScene.ScenePath}...");
				    LevelManager.Instance.LoadScene(subScene, true);
				    
				    while (LevelManager.Instance.IsLoading())
				    {
					    yield return new WaitForEndOfFrame();
				    }

				    // Don't wait past the last scene.
				    if (j != buildProfile.chapters[i].sceneReferences.Count - 1)
				    {
					    Debug.Log($"Wait for {waitTime} seconds...");
					    yield return new WaitForSeconds(waitTime);
				    }
			    }
		    }
		    
		    // cycle is zero-based, so with the default count the last pass logs 4 / 5.
		    Debug.Log($"Finished going through all scenes, session {cycle} / {numberOfFullPlaythroughsToComplete}. Restarting from the top!");
	    }
	    
	    Debug.Log($"Finished playing through all scenes {numberOfFullPlaythroughsToComplete} times in a row!!! Gooooood night.");
	    yield return null;
    }
}
