/*
 * Asset type describing the scenes in a build. It holds top-level scene references plus chapters,
 * each with a localized name, a plain name and its own ordered scene list.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

[CreateAssetMenu(fileName = "New Build Profile", menuName = "The Other Side/New Build Profile", order = 0)]
public class BuildProfileScriptableObject : ScriptableObject
{
    [System.Serializable]
    public class ChapterElement
    {
        public LocalizedString chapterName;
        public string name = "";
        public List<SceneReference> sceneReferences = new List<SceneReference>();
    }

    public List<SceneReference> sceneReferences;
    public List<ChapterElement> chapters = new List<ChapterElement>();
}
