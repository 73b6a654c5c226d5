/*
 * Base receiver for the trigger-listener logic. A value set on ListenerValue raises
 * OnValueChanged, and subclasses react by overriding ValueChanged. Shortly after enabling, the
 * listener works out its grid cell and registers with LogicConnectionManager so it can be paired
 * with a trigger.
 */
using System.Linq;
using UnityEngine;

public class Listener : MonoBehaviour
{
    private float _listenerValue;

    public float ListenerValue
    {
        get => _listenerValue;
        set
        {
            // Changes smaller than 0.0001 are ignored and raise no event.
            if (System.Math.Abs(_listenerValue - value) < 0.0001f)
                return;
            
            _listenerValue = value;
            OnValueChanged?.Invoke(_listenerValue);

        }
    }

    public Vector2Int gridPosition;
    public Trigger connectedTrigger;

    public delegate void OnValueChangedDelegate(float newVal);

    public event OnValueChangedDelegate OnValueChanged;


    private void OnEnable()
    {
        OnValueChanged += ValueChanged;

        // Registration waits 0.1 s after enabling and then reads LogicConnectionManager.Instance.
        Invoke("Init", 0.1f);
    }

    private void OnDisable()
    {
        OnValueChanged -= ValueChanged;
    }

    protected virtual void Init()
    {
        Vector3 gridPos = TileManager.Instance.WorldToGrid(transform.position);
        // The grid x and z are truncated to ints, and the y value is dropped.
        gridPosition = new Vector2Int((int)gridPos.x, (int)gridPos.z);
        
        Tile tile = GetComponent<Tile>();
        if (tile != null)
        {
            // Listeners on ghost tiles or on tiles not registered with the tile manager are never
            // registered, so they are never paired.
            if (!TileManager.Instance.allTiles.Contains(tile) || tile.isGhostTile)
                return;
        }
        
        LogicConnectionManager.Instance.Register(this);
    }

    public virtual void ValueChanged(float newValue)
    {
    }
}
