using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Audio Tileset", menuName = "The Other Side/Tilesets/New Audio Tileset", order = 2)]
public class AudioTilesetScriptableObject : ScriptableObject
{
    // The FMOD SoundBank this tileset uses, display the field as if its a dropdown list.
    [FMODUnity.BankRef]
    public string soundbank;

    [Header("Background Music Track")]
    [FMODUnity.EventRef]
    public string backgroundMusic;

    [Header("Audio Samples and Tile Pairings")]
    public List<AudioTile> tiles = new();
}

// Class template to hold an audio sample and tile pairing as one.
[System.Serializable]
public class AudioTile
{
    public string name;
    public int tileValue;

    [FMODUnity.EventRef]
    public string sample;
}
