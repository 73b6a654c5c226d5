using System.Collections.Generic;
using UnityEngine;

/// generic scriptable object for Character Creation maps
[CreateAssetMenu(fileName = "New Character Creation Object", 
    menuName = "The Other Side/New Character Creation Object", order = 0)]
public class CharacterCreationScriptableObject : ScriptableObject
{
    /// <summary>
    /// One selectable set. sprites is indexed by expression and needs at least
    /// requiredTextureTypes.Count entries.
    /// </summary>
    [System.Serializable]
    public class TextureContainer
    {
        public string name;
        public List<Texture2D> textures;
        public List<Sprite> sprites;
    }

    /// list of texture types required to setup the character for class 
    public List<string> requiredTextureTypes;
    
    /// list of texture containers for drop-down menu 
    public List<TextureContainer> texturesList;
}
