/*
 * Holds a singleton interaction state that raises OnInteractionStateChanged only when a new value
 * differs from the current one. Its input hooks are empty virtual methods for subclasses to
 * override.
 */
using UnityEngine;

public class InteractionManager : MonoBehaviour
{ 
    public static InteractionManager Instance;
    
    private InteractionState _interactionState = InteractionState.idle;

    public event InteractionStateChangedDelegate OnInteractionStateChanged;

    public InteractionState movementState
    {
        get => _interactionState;
        set
        {
            // Assigning the current state again returns early, so listeners only hear actual
            // changes.
            if (_interactionState == value) return;
            _interactionState = value;
            OnInteractionStateChanged?.Invoke(_interactionState);
        }
    }
    
    private void OnEnable()
    {
        Initialize();
    }
    
    /// <summary>
    /// The first instance to be enabled claims Instance; any later one logs an error and leaves
    /// Instance unchanged.
    /// </summary>
    protected virtual void Initialize()
    {
        if (Instance != null)
        {
            Debug.LogError("There already is an instance of GameStateManager!");
            return;
        }
        
        Instance = this;
    }
    
    public virtual void UpdateMovementState(Vector2 deltaTranslation)
    {
    }
    
    public virtual void EnterMovementState(Vector2 deltaTranslation)
    {
    }
    
    public virtual void EnterMomentumState(Vector2 deltaTranslation)
    {
    }
    
    public virtual void OnTap(Vector2 tapPoint)
    {
    }
    
    public virtual void UpdateTileSelectorPosition_DirectInput(Vector2 deltaTranslation)
    {
    }

    public virtual void UpdateTileSelectorPosition_CursorInput(Vector2 screenPosition)
    {
    }
    
    public delegate void InteractionStateChangedDelegate(InteractionState newState);

    public enum InteractionState
    {
        moving,
        momentum,
        idle
    }
}
