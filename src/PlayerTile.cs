/*
 * Player tile holding a localized character name and a pronoun, which can be replaced on enable by
 * pronouns stored in save data. It never counts as a grid limit.
 */
using I2.Loc;
using UnityEngine;

public class PlayerTile : Tile
{
    public enum Pronoun
    {
        TheyThem,
        SheHer,
        HeHim
    }

    [Header("Character Name (can be translated)")]
    public LocalizedString characterName;
    public Pronoun pronoun;
    public bool usePlayerDefinedCharacterPronouns;

    public bool canInteract = true;

    protected override void OnEnable()
    {
        base.OnEnable();
        // The saved pronoun overwrites the inspector value after the base enable has run.
        if (usePlayerDefinedCharacterPronouns)
        {
            pronoun = SaveDataManager.Instance.RetrievePlayerDefinedPronouns();
        }
    }

    public override void CheckIfGridLimit(Camera cam, float padding)
    {
        isGridLimit = false;
    }
}
