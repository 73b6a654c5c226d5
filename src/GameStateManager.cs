/*
 * Turns drag, cursor and gamepad input into scroll movement and tile selection. Drag and momentum
 * phases are passed to MovementStateManager and MomentumStateManager, together with the movement
 * limits kept here. Each frame, Update advances momentum while in the momentum state, then works
 * out the per-frame scroll delta from GetScrollValue. Before each drag update, the scroll
 * direction is recomputed from the path's start tile. Cursor input selects the tile nearest a ray
 * hit on the y = 0 ground plane, while directional input steps to a neighbouring tile with a
 * key-repeat style delay.
 */
using Klak.Math;

public class GameStateManager : InteractionManager {
    public delegate void PathHasBeenGeneratedDelegate(PathManager.PathObject path);

    public delegate void ScrollDeltaChangedDelegate(float scrollDelta);

    public UnityEngine.Canvas canvas;
    public Tile StartTile { get; set; }

    /// <summary>
    /// Wait before the second step of a held direction. Later steps use moveRepeatRate instead (see
    /// UpdateTileSelectorPosition_DirectInput).
    /// </summary>
    [UnityEngine.Range(0.01f, 0.5f)] public float moveRepeatDelay = 0.5f;
    [UnityEngine.Range(0.01f, 0.5f)] public float moveRepeatRate = 0.1f;

    /// <summary>
    /// Time of the last accepted directional step, paired with the count of steps taken since the
    /// input last returned to zero.
    /// </summary>
    float _lastMoveTime;
    int _consecutiveMoveCount = 0;

    /// <summary>
    /// Holds the value from UpdateScrollDirection_StartTile on every drag update. That value is a
    /// dot product, or 0 when the path has at most one tile. UpdateScrollDirection_ClosestTile
    /// writes only +1 or -1 here.
    /// </summary>
    internal float scrollDirection = 1f;

    internal const float NegativeFeedbackAmplitude = 0.04f;
    internal const float SpeedMultiplier = 1f;
    internal const float SpringDampener = 25f;
    public UnityEngine.Camera camera;

    float _prevScrollDelta;
    internal DTween momentumTween;

    /// <summary>
    /// Write-only: OnScrollDeltaChanged fires only when the new delta differs from the last by at
    /// least 0.0001, so a run of equal deltas, such as a resting 0, is reported once.
    /// </summary>
    float ScrollDelta {
        set {
            if (System.Math.Abs(_prevScrollDelta - value) < 0.0001f)
                return;

            _prevScrollDelta = value;
            OnScrollDeltaChanged?.Invoke(_prevScrollDelta);
        }
    }

    public event PathHasBeenGeneratedDelegate OnPathHasBeenGenerated;
    public event ScrollDeltaChangedDelegate OnScrollDeltaChanged;

    /// <summary>
    /// Write-only trigger: setting true while a subscriber exists publishes PathManager's current
    /// path object; setting false does nothing.
    /// </summary>
    internal bool PathHasBeenGenerated {
        set {
            if (OnPathHasBeenGenerated != null && value)
                OnPathHasBeenGenerated?.Invoke(PathManager.Instance.pathObject);
        }
    }

    float _accumulatedScrollValue;
    float _prevScrollValueForScrollDelta;
    /// <summary>
    /// Value that last caused haptics; UpdateVibration compares against it so feedback fires once
    /// per change.
    /// </summary>
    internal float lastVibrateValue;
    /// <summary>
    /// Movement bounds forwarded to the state managers on every drag and momentum update.
    /// </summary>
    bool _movementIsLimited;
    float _maximumPositiveMovement;
    float _maximumNegativeMovement;
    float _directInputUpdateTick;

    void Update() {
        if (movementState == InteractionState.momentum) {
            MomentumStateManager.UpdateMomentumState(_movementIsLimited, _maximumPositiveMovement,
                _maximumNegativeMovement);
        }

        // The delta is taken before the previous value is overwritten: a scroll value of 3.5 after
        // 3.2 gives 0.3.
        ScrollDelta = GetScrollValue() - _prevScrollValueForScrollDelta;
        _prevScrollValueForScrollDelta = GetScrollValue();
    }

    public override void UpdateMovementState(UnityEngine.Vector2 deltaTranslation) {
        // Recomputed on every drag update, before the movement update runs.
        scrollDirection = UpdateScrollDirection_StartTile.UpdateScrollDirection(deltaTranslation, camera);

        MovementStateManager.HandleUpdateMovementState(deltaTranslation, _movementIsLimited, _maximumPositiveMovement,
            _maximumNegativeMovement);
    }

    public override void EnterMovementState(UnityEngine.Vector2 deltaTranslation) {
        MovementStateManager.HandleEnterMovementState(deltaTranslation);
    }

    public override void EnterMomentumState(UnityEngine.Vector2 deltaTranslation) {
        MomentumStateManager.EnterMomentumState(deltaTranslation);
    }

    public override void UpdateTileSelectorPosition_CursorInput(UnityEngine.Vector2 screenPosition) {
        UnityEngine.Ray ray = camera.ScreenPointToRay(screenPosition);

        // Projects the screen point onto the y = 0 plane to find the ground point under the
        // cursor.
        UnityEngine.Plane xzPlane = new UnityEngine.Plane(UnityEngine.Vector3.up, UnityEngine.Vector3.zero);
        xzPlane.Raycast(ray, out float hitDistance);
        UnityEngine.Vector3 hitPosition = ray.GetPoint(hitDistance);

        Tile tileClosestToPosition = TileManager.Instance.GetTileClosestToPositionRealTime(hitPosition);

        // A null lookup leaves the current selection unchanged.
        if (tileClosestToPosition != null)
            TileSelector.Instance.selectedTile = tileClosestToPosition;
    }

    public override void UpdateTileSelectorPosition_DirectInput(UnityEngine.Vector2 deltaTranslation) {
        // Zero input ends a run of steps, so the next press moves at once.
        if (deltaTranslation == UnityEngine.Vector2.zero) {
            _consecutiveMoveCount = 0;
            return;
        }

        bool allowInput = true;

        float now = UnityEngine.Time.time;

        // The first step of a run is always allowed. The second waits for more than
        // moveRepeatDelay, and later steps for more than moveRepeatRate. With the defaults,
        // holding a direction steps at once, again after 0.5 s, then about every 0.1 s.
        if (_consecutiveMoveCount > 0) {
            allowInput = _consecutiveMoveCount > 1
                ? now > _lastMoveTime + moveRepeatRate
                : now > _lastMoveTime + moveRepeatDelay;
        }

        if (!allowInput) return;

        // The screen delta becomes a world direction so the selector picks the neighbour lying
        // that way.
        TileSelector.Instance.SwitchToNeighbourTile(DeltaScreenToWorldSpace(deltaTranslation));

        _lastMoveTime = now;
        _consecutiveMoveCount++;
    }

    public override void OnTap(UnityEngine.Vector2 tapPoint) {
        // Fires the selected tile's Interactable, if it has one, before the base tap handling.
        if (TileSelector.Instance != null &&
            TileSelector.Instance.selectedTile != null) {
            Interactable selectedTileInteractable =
                TileSelector.Instance.selectedTile.GetComponent<Interactable>();

            if (selectedTileInteractable != null) {
                selectedTileInteractable.TryTriggerButtonEvents();
            }
        }

        base.OnTap(tapPoint);
    }

    public void SetMovementLimits(bool movementIsLimited, float positive, float negative) {
        _movementIsLimited = movementIsLimited;
        _maximumPositiveMovement = positive;
        _maximumNegativeMovement = negative;
    }

    /// <summary>
    /// Unlimited state: the flag is off and the bounds are float.MaxValue and float.MinValue, the
    /// most negative float.
    /// </summary>
    public void ClearMovementLimitsInfo() {
        _movementIsLimited = false;
        _maximumPositiveMovement = float.MaxValue;
        _maximumNegativeMovement = float.MinValue;
    }

    /// <summary>
    /// Vibrates when a new tile is hit
    /// </summary>
    public void UpdateVibration(float newVibrateValue) {
        // No vibration or audio while the path has fewer than two tiles.
        if (PathManager.Instance.pathObject.path.Count < 2) {
            return;
        }

        // Only a change of at least 0.0001 counts as reaching a new tile.
        if (System.Math.Abs(newVibrateValue - lastVibrateValue) < 0.0001f)
            return;
        ScrollVibration.Vibrate(ScrollVibration.HapticTypes.LightImpact);

        if (PlayerInputAudio.Instance != null)
            PlayerInputAudio.Instance.DoTileMovementAudio();

        lastVibrateValue = newVibrateValue;
    }

    /// <summary>
    /// Converts input_delta in screen space to world space
    /// Note: We always need screen-space movement up and right based on the camera
    /// </summary>
    public UnityEngine.Vector3 DeltaScreenToWorldSpace(UnityEngine.Vector2 inputDelta) {
        // Camera forward flattened onto the ground, so vertical input moves along the ground
        // whatever the camera pitch.
        UnityEngine.Vector3 forward = UnityEngine.Vector3
            .Scale(camera.transform.forward, new UnityEngine.Vector3(1, 0, 1)).normalized;
        // Input y maps to flattened forward and input x to camera right. The sum is reduced to a
        // unit direction, and its length is set below.
        UnityEngine.Vector3
            direction = inputDelta.y * forward + inputDelta.x * camera.transform.right;
        direction.Normalize();

        // The old math measures the input's span on the ground. The other branch scales by frame
        // time: an input of length 10 at 0.016 s per frame gives length 0.16.
        if (useOldDeltaMath)
            direction *= CalculateMagnitudeInWorldSpace(inputDelta);
        else {
            direction *= UnityEngine.Time.deltaTime * inputDelta.magnitude;
        }

        return direction;
    }

    /// <summary>
    /// Casts the screen origin (bottom-left) and the canvas-scaled delta onto the ground plane and
    /// returns the distance between the two hits. This is the delta's size on the ground near that
    /// corner.
    /// </summary>
    float CalculateMagnitudeInWorldSpace(UnityEngine.Vector2 inputDelta) {
        UnityEngine.Vector2 absoluteDelta = inputDelta * canvas.scaleFactor;
        UnityEngine.Plane xzPlane = new UnityEngine.Plane(UnityEngine.Vector3.up, UnityEngine.Vector3.zero);
        UnityEngine.Ray ray = camera.ScreenPointToRay(UnityEngine.Vector3.zero);
        xzPlane.Raycast(ray, out float hitDistance);
        UnityEngine.Ray ray2 = camera.ScreenPointToRay(absoluteDelta);
        xzPlane.Raycast(ray2, out float hitDistance2);
        UnityEngine.Vector3 hitPosition = ray.GetPoint(hitDistance);
        UnityEngine.Vector3 hitPosition2 = ray2.GetPoint(hitDistance2);

        return (hitPosition - hitPosition2).magnitude;
    }

    public void SetAccumulatedScrollValue(float f) {
        _accumulatedScrollValue = f;
    }

    public float GetAccumulatedScrollValue() {
        return _accumulatedScrollValue;
    }

    public float GetScrollValue() {
        // During momentum the tween's position stands in for the accumulated drag value, so Update
        // derives deltas the same way in both states.
        if (movementState != InteractionState.momentum) {
            return _accumulatedScrollValue;
        }

        return momentumTween.position;
    }

    public bool useOldDeltaMath;
}
