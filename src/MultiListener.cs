/*
 * A listener that passes its value on to other listeners. After registering like a base listener,
 * it finds the listeners at childListenerCoords. Every value it then receives is scaled,
 * optionally inverted, and written into each child's ListenerValue.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MultiListener : Listener
{
   [Space]
   public float valueMultiplier = 1f;
   public bool oneMinus;
   
   [Space]
   public List<Vector2Int> childListenerCoords;
   public List<Listener> childListeners;
   
   protected override void Init()
   {
      Vector3 gridPos = TileManager.Instance.WorldToGrid(transform.position);
      gridPosition = new Vector2Int((int)gridPos.x, (int)gridPos.z);
        
      Tile tile = GetComponent<Tile>();
      if (tile != null)
      {
         if (!TileManager.Instance.allTiles.Contains(tile) || tile.isGhostTile)
            return;
      }
        
      LogicConnectionManager.Instance.Register(this);

      // Children are looked up 0.2 s after Init. A child not registered with the manager by then
      // is skipped for good.
      Invoke("SetupChildListeners", 0.2f);
   }


   void SetupChildListeners()
   {
      foreach (var childListenerCoord in childListenerCoords)
      {
         Listener childListener = LogicConnectionManager.Instance.listenersInScene.FirstOrDefault(listener => listener.gridPosition == childListenerCoord);
         if (childListener != null)
         {
            childListeners.Add(childListener);
            
            // Each child gets this listener's connected trigger as it stands at setup time.
            childListener.connectedTrigger = this.connectedTrigger;
         }
         
      }   
   }

   public override void ValueChanged(float newValue)
   {
      // Example: a value of 0.3 with multiplier 2 and oneMinus set gives 1 - 0.6 = 0.4.
      float val = newValue * valueMultiplier;
      
      if (oneMinus)
         val = 1f - val;
      
      base.ValueChanged(val);
      
      foreach (var childListener in childListeners)
         childListener.ListenerValue = val;
   }
   
}
