/*
 * Picks sprites from character creation assets. The texture set comes from a saved integer read
 * under the face key, the legs key or a custom key, and the sprite within that set comes from
 * selectedTexture or from a texture-type name.
 */
using UnityEngine;

public class DisplayCharacterCreationTexture : MonoBehaviour
{
    public enum SaveDataType { Face, Legs, Custom }
    
    public int selectedTextureSet;
    public int selectedTexture;
    public string customSaveDataString = "";
    
    public CharacterCreationScriptableObject characterCreationAssets;
    public SaveDataType saveDataType;

    /// <summary>
    /// Returns the displayed sprite, using GetTextureSetFromSaveData and selectedTexture
    /// </summary>
    public Sprite GetSelectedTexture()
    {
        if (characterCreationAssets == null)
            return null;
        
        var selectedTextureSetIndex = GetTextureSetFromSaveData();
        
        return characterCreationAssets.texturesList[selectedTextureSetIndex].sprites[selectedTexture];
    }

    public Sprite GetSpriteFromSelectedSet(string textureToGet)
    {
        // The sprite index is the position of the name in requiredTextureTypes, so sprites in each
        // set follow that list's order.
        var index = characterCreationAssets.requiredTextureTypes.IndexOf(textureToGet);

        return characterCreationAssets.texturesList[GetTextureSetFromSaveData()].sprites[index];
    }

    public int GetTextureSetFromSaveData()
    {
        var saveData = SaveDataManager.Instance;

        // Without a SaveDataManager instance, set 0 is used.
        if (saveData == null)
            return 0;
        
        var textureSet = saveDataType switch
        {
            SaveDataType.Face => saveData.CheckSavedInt("PLAYER_FACE"),
            SaveDataType.Legs => saveData.CheckSavedInt("PLAYER_LEGS"),
            SaveDataType.Custom => saveData.CheckSavedInt(customSaveDataString),
            _ => null
        };

        // A missing saved value also falls back to set 0.
        return textureSet ?? 0;
    }
}
