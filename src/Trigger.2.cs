using UnityEngine;

/// <summary>
/// Registers itself with LogicConnectionManager a moment after being enabled, then passes received
/// values straight to its connected listener.
/// </summary>
public class Trigger : MonoBehaviour
{
	public float triggerValue;
	public Listener connectedListener;
	public Vector2Int gridPosition;

	public virtual void OnTriggerUpdateReceived(float value)
	{
		// With no connected listener, the value is dropped.
		if (connectedListener != null)
		{
			connectedListener.ListenerValue = value;
		}
	}
	
	private void OnEnable()
	{
		// Registration runs 0.1 seconds after enabling, not at once. Each re-enable schedules
		// another Init.
		Invoke(nameof(Init), 0.1f);
	}
	
	protected virtual void Init()
	{
		Vector3 position = TileManager.Instance.WorldToGrid(transform.position);
		// Grid x comes from the world x and grid y from the world z, both truncated toward zero by
		// the int cast.
		gridPosition = new Vector2Int((int)position.x, (int)position.z);

		// Make a check to see if the logic element is on a tile.
		// This is necessary because for some reason objects seem to spawn on top of tiles however they don't really affect game actors/check
		// if the get interacted with/get triggered.
		Tile tile = GetComponent<Tile>();
		if (tile != null)
		{
			// A Tile that TileManager does not list, or that is a ghost tile, never registers and
			// so never takes part in logic links.
			if (!(TileManager.Instance.allTiles.Contains(tile) && !tile.isGhostTile))
			{
				return;
			}
		}
		
		LogicConnectionManager.Instance.Register(this);
	}
}
