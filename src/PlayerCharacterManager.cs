/*
 * Keeps one scene-wide PlayerCharacterManager that links the character entries set in the
 * inspector to the tiles present in the level and drives their face sprites. Awake publishes the
 * static Instance. The Start coroutine waits until the end of the first frame, finds each
 * character's PlayerTile in TileManager.Instance.allTiles by its localization term, caches that
 * tile's face and legs FaceSwitcher children and applies the level-load emotion. The reflection
 * entry takes the first PlayerReflectionTile instead. The public SetEmotion and SetLookLeft
 * methods use the cached face or look it up again through GetFaceSwitcher, and do nothing when the
 * character has no tile in the level.
 */
using System.Collections;
using System.Linq;
using I2.Loc;
using UnityEngine;

public class PlayerCharacterManager : MonoBehaviour
{
    /// <summary>
    /// Static access point for other scripts; it holds whichever instance ran Awake first.
    /// </summary>
    public static PlayerCharacterManager Instance;

    /// <summary>
    /// Settings for one character from the inspector, plus the tile and switchers found for it at
    /// runtime. The term in characterName is the key compared against PlayerTile.characterName.
    /// </summary>
    [System.Serializable]
    public class CharacterReference
    {
        [Space]
        public LocalizedString characterName;

        /// <summary>
        /// Start fills this in. It stays null when no PlayerTile in the level has the same term,
        /// and then every setter for this character changes nothing.
        /// </summary>
        public PlayerTile runtimeTileReference;

        public FaceSwitcher face;
        public FaceSwitcher legs;

        /// <summary>
        /// Start applies this to the face switcher once; later changes come only through the
        /// SetEmotion methods.
        /// </summary>
        public string emotionAtLevelLoad = "Normal";
    }

    /// <summary>
    /// Works like CharacterReference but has no name, because the reflection tile is found by its
    /// type alone.
    /// </summary>
    [System.Serializable]
    public class ReflectionCharacterReference
    {
        [Space]
        public PlayerReflectionTile runtimeTileReference;

        public FaceSwitcher face;
        public FaceSwitcher legs;

        public string emotionAtLevelLoad = "Normal";
    }

    private void Awake()
    {
        // A second manager logs an error and returns without replacing Instance, so calls through
        // Instance keep reaching the first one.
        if (Instance != null)
        {
            Debug.LogError("There are multiple instances of TileManager, this is not supported!");
            return;
        }

        Instance = this;
    }
    private IEnumerator Start()
    {
        // Resumes after every Start of the first frame has run, so other objects have had that
        // frame to set up TileManager.Instance and its allTiles list before it is searched.
        yield return new WaitForEndOfFrame();

        // Compares the localization term key (mTerm) rather than translated text, so the match
        // works in any language. If two tiles share a term, the first one in allTiles wins. The
        // cast only ever sees a PlayerTile or null.
        playerCharacter.runtimeTileReference = (PlayerTile)TileManager.Instance.allTiles.FirstOrDefault
            (tile => tile is PlayerTile p && p.characterName.mTerm == playerCharacter.characterName.mTerm);

        if (playerCharacter.runtimeTileReference != null)
        {
            // GetComponentsInChildren without includeInactive skips switchers on inactive objects,
            // so a hidden sprite variant is never cached.
            FaceSwitcher[] faceSwitchers = playerCharacter.runtimeTileReference.GetComponentsInChildren<FaceSwitcher>();

            // If the tile has no Face switcher, face stays null and no emotion is set. The setters
            // later try again through GetFaceSwitcher.
            playerCharacter.face = faceSwitchers.FirstOrDefault(switcher => switcher.spriteType == FaceSwitcher.SpriteType.Face);
            if (playerCharacter.face != null)
            {
                playerCharacter.face.SetEmotion(playerCharacter.emotionAtLevelLoad);
            }

            // Legs are only stored here; no emotion or direction is applied to them.
            playerCharacter.legs = faceSwitchers.FirstOrDefault(switcher => switcher.spriteType == FaceSwitcher.SpriteType.Legs);
        }

        // The same match, cache and apply steps repeat for each named CharacterReference field
        // below, so a change to one block has to be copied into each of the others.
        tove.runtimeTileReference = (PlayerTile)TileManager.Instance.allTiles.FirstOrDefault
            (tile => tile is PlayerTile p && p.characterName.mTerm == tove.characterName.mTerm);

        if (tove.runtimeTileReference != null)
        {
            FaceSwitcher[] faceSwitchers = tove.runtimeTileReference.GetComponentsInChildren<FaceSwitcher>();

            tove.face = faceSwitchers.FirstOrDefault(switcher => switcher.spriteType == FaceSwitcher.SpriteType.Face);
            if (tove.face != null)
            {
                tove.face.SetEmotion(tove.emotionAtLevelLoad);
            }

            tove.legs = faceSwitchers.FirstOrDefault(switcher => switcher.spriteType == FaceSwitcher.SpriteType.Legs);
        }

        bruna.runtimeTileReference = (PlayerTile)TileManager.Instance.allTiles.FirstOrDefault
            (tile => tile is PlayerTile p && p.characterName.mTerm == bruna.characterName.mTerm);

        if (bruna.runtimeTileReference != null)
        {
            FaceSwitcher[] faceSwitchers = bruna.runtimeTileReference.GetComponentsInChildren<FaceSwitcher>();

            bruna.face = faceSwitchers.FirstOrDefault(switcher => switcher.spriteType == FaceSwitcher.SpriteType.Face);
            if (bruna.face != null)
            {
                bruna.face.SetEmotion(bruna.emotionAtLevelLoad);
            }

            bruna.legs = faceSwitchers.FirstOrDefault(switcher => switcher.spriteType == FaceSwitcher.SpriteType.Legs);
        }

        exupery.runtimeTileReference = (PlayerTile)TileManager.Instance.allTiles.FirstOrDefault
            (tile => tile is PlayerTile p && p.characterName.mTerm == exupery.characterName.mTerm);

        if (exupery.runtimeTileReference != null)
        {
            FaceSwitcher[] faceSwitchers = exupery.runtimeTileReference.GetComponentsInChildren<FaceSwitcher>();

            exupery.face = faceSwitchers.FirstOrDefault(switcher => switcher.spriteType == FaceSwitcher.SpriteType.Face);
            if (exupery.face != null)
            {
                exupery.face.SetEmotion(exupery.emotionAtLevelLoad);
            }

            exupery.legs = faceSwitchers.FirstOrDefault(switcher => switcher.spriteType == FaceSwitcher.SpriteType.Legs);
        }

        sendak.runtimeTileReference = (PlayerTile)TileManager.Instance.allTiles.FirstOrDefault
            (tile => tile is PlayerTile p && p.characterName.mTerm == sendak.characterName.mTerm);

        if (sendak.runtimeTileReference != null)
        {
            FaceSwitcher[] faceSwitchers = sendak.runtimeTileReference.GetComponentsInChildren<FaceSwitcher>();

            sendak.face = faceSwitchers.FirstOrDefault(switcher => switcher.spriteType == FaceSwitcher.SpriteType.Face);
            if (sendak.face != null)
            {
                sendak.face.SetEmotion(sendak.emotionAtLevelLoad);
            }

            sendak.legs = faceSwitchers.FirstOrDefault(switcher => switcher.spriteType == FaceSwitcher.SpriteType.Legs);
        }

        tomi.runtimeTileReference = (PlayerTile)TileManager.Instance.allTiles.FirstOrDefault
            (tile => tile is PlayerTile p && p.characterName.mTerm == tomi.characterName.mTerm);

        if (tomi.runtimeTileReference != null)
        {
            FaceSwitcher[] faceSwitchers = tomi.runtimeTileReference.GetComponentsInChildren<FaceSwitcher>();

            tomi.face = faceSwitchers.FirstOrDefault(switcher => switcher.spriteType == FaceSwitcher.SpriteType.Face);
            if (tomi.face != null)
            {
                tomi.face.SetEmotion(tomi.emotionAtLevelLoad);
            }

            tomi.legs = faceSwitchers.FirstOrDefault(switcher => switcher.spriteType == FaceSwitcher.SpriteType.Legs);
        }

        lindgren.runtimeTileReference = (PlayerTile)TileManager.Instance.allTiles.FirstOrDefault
            (tile => tile is PlayerTile p && p.characterName.mTerm == lindgren.characterName.mTerm);

        if (lindgren.runtimeTileReference != null)
        {
            FaceSwitcher[] faceSwitchers = lindgren.runtimeTileReference.GetComponentsInChildren<FaceSwitcher>();

            lindgren.face = faceSwitchers.FirstOrDefault(switcher => switcher.spriteType == FaceSwitcher.SpriteType.Face);
            if (lindgren.face != null)
            {
                lindgren.face.SetEmotion(lindgren.emotionAtLevelLoad);
            }

            lindgren.legs = faceSwitchers.FirstOrDefault(switcher => switcher.spriteType == FaceSwitcher.SpriteType.Legs);
        }

        // Any PlayerReflectionTile counts, with no name check, so in a level with several of them
        // the first in allTiles is used.
        reflectionCharacter.runtimeTileReference = (PlayerReflectionTile)TileManager.Instance.allTiles.FirstOrDefault
            (tile => tile is PlayerReflectionTile);

        if (reflectionCharacter.runtimeTileReference != null)
        {
            FaceSwitcher[] faceSwitchers = reflectionCharacter.runtimeTileReference.GetComponentsInChildren<FaceSwitcher>();

            reflectionCharacter.face = faceSwitchers.FirstOrDefault(switcher => switcher.spriteType == FaceSwitcher.SpriteType.Face);
            if (reflectionCharacter.face != null)
            {
                reflectionCharacter.face.SetEmotion(reflectionCharacter.emotionAtLevelLoad);
            }

            reflectionCharacter.legs = faceSwitchers.FirstOrDefault(switcher => switcher.spriteType == FaceSwitcher.SpriteType.Legs);
        }
    }

    public void SetEmotion_Player(string emotion)
    {
        // Unity's == also treats a destroyed FaceSwitcher as null, so a destroyed face is looked
        // up again from the tile. A character absent from this level has none, and the call is
        // skipped.
        if (playerCharacter.face == null)
        {
            playerCharacter.face = GetFaceSwitcher(playerCharacter.runtimeTileReference, FaceSwitcher.SpriteType.Face);
        }

        playerCharacter.face?.SetEmotion(emotion);
    }

    /// <summary>
    /// Passing false turns the face right. When no face can be found, neither direction is applied.
    /// </summary>
    public void SetLookLeft_Player(bool lookLeft)
    {
        if (playerCharacter.face == null)
        {
            playerCharacter.face = GetFaceSwitcher(playerCharacter.runtimeTileReference, FaceSwitcher.SpriteType.Face);
        }

        if (lookLeft)
        {
            playerCharacter.face?.SetLookLeft();
        }
        else
        {
            playerCharacter.face?.SetLookRight();
        }
    }

    /// <summary>
    /// Reflection versions of the player methods: the same lazy lookup, applied to the tile that
    /// Start found by type.
    /// </summary>
    public void SetEmotion_Reflection(string emotion)
    {
        if (reflectionCharacter.face == null)
        {
            reflectionCharacter.face = GetFaceSwitcher(reflectionCharacter.runtimeTileReference, FaceSwitcher.SpriteType.Face);
        }

        reflectionCharacter.face?.SetEmotion(emotion);
    }

    public void SetLookLeft_Reflection(bool lookLeft)
    {
        if (reflectionCharacter.face == null)
        {
            reflectionCharacter.face = GetFaceSwitcher(reflectionCharacter.runtimeTileReference, FaceSwitcher.SpriteType.Face);
        }

        if (lookLeft)
        {
            reflectionCharacter.face?.SetLookLeft();
        }
        else
        {
            reflectionCharacter.face?.SetLookRight();
        }
    }

    /// <summary>
    /// Each named character has this same pair of methods; they differ only in the field they read
    /// and write.
    /// </summary>
    public void SetEmotion_Tove(string emotion)
    {
        if (tove.face == null)
        {
            tove.face = GetFaceSwitcher(tove.runtimeTileReference, FaceSwitcher.SpriteType.Face);
        }

        tove.face?.SetEmotion(emotion);
    }

    public void SetLookLeft_Tove(bool lookLeft)
    {
        if (tove.face == null)
        {
            tove.face = GetFaceSwitcher(tove.runtimeTileReference, FaceSwitcher.SpriteType.Face);
        }

        if (lookLeft)
        {
            tove.face?.SetLookLeft();
        }
        else
        {
            tove.face?.SetLookRight();
        }
    }

    public void SetEmotion_Bruna(string emotion)
    {
        if (bruna.face == null)
        {
            bruna.face = GetFaceSwitcher(bruna.runtimeTileReference, FaceSwitcher.SpriteType.Face);
        }

        bruna.face?.SetEmotion(emotion);
    }

    public void SetLookLeft_Bruna(bool lookLeft)
    {
        if (bruna.face == null)
        {
            bruna.face = GetFaceSwitcher(bruna.runtimeTileReference, FaceSwitcher.SpriteType.Face);
        }

        if (lookLeft)
        {
            bruna.face?.SetLookLeft();
        }
        else
        {
            bruna.face?.SetLookRight();
        }
    }

    public void SetEmotion_Exupery(string emotion)
    {
        if (exupery.face == null)
        {
            exupery.face = GetFaceSwitcher(exupery.runtimeTileReference, FaceSwitcher.SpriteType.Face);
        }

        exupery.face?.SetEmotion(emotion);
    }

    public void SetLookLeft_Exupery(bool lookLeft)
    {
        if (exupery.face == null)
        {
            exupery.face = GetFaceSwitcher(exupery.runtimeTileReference, FaceSwitcher.SpriteType.Face);
        }

        if (lookLeft)
        {
            exupery.face?.SetLookLeft();
        }
        else
        {
            exupery.face?.SetLookRight();
        }
    }

    public void SetEmotion_Sendak(string emotion)
    {
        if (sendak.face == null)
        {
            sendak.face = GetFaceSwitcher(sendak.runtimeTileReference, FaceSwitcher.SpriteType.Face);
        }

        sendak.face?.SetEmotion(emotion);
    }

    public void SetLookLeft_Sendak(bool lookLeft)
    {
        if (sendak.face == null)
        {
            sendak.face = GetFaceSwitcher(sendak.runtimeTileReference, FaceSwitcher.SpriteType.Face);
        }

        if (lookLeft)
        {
            sendak.face?.SetLookLeft();
        }
        else
        {
            sendak.face?.SetLookRight();
        }
    }

    public void SetEmotion_Tomi(string emotion)
    {
        if (tomi.face == null)
        {
            tomi.face = GetFaceSwitcher(tomi.runtimeTileReference, FaceSwitcher.SpriteType.Face);
        }

        tomi.face?.SetEmotion(emotion);
    }

    public void SetLookLeft_Tomi(bool lookLeft)
    {
        if (tomi.face == null)
        {
            tomi.face = GetFaceSwitcher(tomi.runtimeTileReference, FaceSwitcher.SpriteType.Face);
        }

        if (lookLeft)
        {
            tomi.face?.SetLookLeft();
        }
        else
        {
            tomi.face?.SetLookRight();
        }
    }

    public void SetEmotion_Lindgren(string emotion)
    {
        if (lindgren.face == null)
        {
            lindgren.face = GetFaceSwitcher(lindgren.runtimeTileReference, FaceSwitcher.SpriteType.Face);
        }

        lindgren.face?.SetEmotion(emotion);
    }

    public void SetLookLeft_Lindgren(bool lookLeft)
    {
        if (lindgren.face == null)
        {
            lindgren.face = GetFaceSwitcher(lindgren.runtimeTileReference, FaceSwitcher.SpriteType.Face);
        }

        if (lookLeft)
        {
            lindgren.face?.SetLookLeft();
        }
        else
        {
            lindgren.face?.SetLookRight();
        }
    }

    /// <summary>
    /// Fallback lookup used by every setter whenever its cached face is null or has been destroyed.
    /// </summary>
    private FaceSwitcher GetFaceSwitcher(Tile characterTile, FaceSwitcher.SpriteType spriteType)
    {
        // A character with no tile in the level reaches this point on every setter call, because
        // face stays null. For example, each SetEmotion call for such a character logs this error
        // again and changes nothing.
        if (characterTile == null)
        {
            Debug.LogError("FaceSwitcher: Character Tile is null!");
            return null;
        }

        // Takes only switchers whose own GameObject is active and whose type matches, and returns
        // the first one in hierarchy order, or null if there is none.
        return characterTile.GetComponentsInChildren<FaceSwitcher>().FirstOrDefault
            (switcher => switcher.gameObject.activeSelf && switcher.spriteType == spriteType);
    }

    /// <summary>
    /// These fields are public and their types are Serializable, so they are set in the inspector.
    /// Start only fills in their runtime fields.
    /// </summary>
    public CharacterReference playerCharacter;

    public ReflectionCharacterReference reflectionCharacter;

    /// <summary>
    /// The characterName term of each entry must match the term of a PlayerTile in the level;
    /// otherwise that character's setters do nothing.
    /// </summary>
    public CharacterReference tove;
    public CharacterReference bruna;
    public CharacterReference exupery;
    public CharacterReference sendak;
    public CharacterReference tomi;
    public CharacterReference lindgren;
}
