/*
 * Spawns numberOfSpleensToSpawn sprites under this object after random delays and fades and scales
 * each one in. Every frame it turns each sprite to face the camera, rolled by its own random angle
 * about the view axis. OnEnable schedules the spawns only once per component. SpawnSpleenMesh
 * builds each sprite and records it with its angle in _spleenTransforms, which Update and the
 * gizmos read. EraseSpleens, or ticking eraseSpleensToggle, fades and shrinks every recorded
 * sprite and then destroys the whole GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class Spleen : MonoBehaviour
{
    [MinMaxSlider(-180, 180)] 
    public Vector2 rotationRange = new Vector2(-22.5f, 22.5f);

    public bool invertRange = false;

    [Space]
    [MinMaxSlider(0, 20)]
    public Vector2 spawnTimer = new Vector2(.5f, 1.5f);

    [Range(1, 6)] 
    public int numberOfSpleensToSpawn = 1;
    
    [Range(0, 6)] 
    public float fadeInTime = 1.5f;

    [Space] 
    public List<Sprite> sprites = new List<Sprite>();
    public Material spleenMaterial;
    
    [Space] 
    public Transform cameraTransformOverride;

    private Transform _cameraTransform;
    private readonly List<SpleenInstance> _spleenTransforms = new List<SpleenInstance>();
    private float _randomAngle = 0;

    [Space]
    public bool eraseSpleensToggle;
    [HideInInspector]
    public float biggestSpawnDelay;

    private bool _spleenSpawned;

    private void OnEnable()
    {
        if (_spleenSpawned) return;
        if (cameraTransformOverride != null)
        {
            _cameraTransform = cameraTransformOverride;
        }
        else
        {
            _cameraTransform = Camera.main.transform;
        }
        // Written as !(>= 0), so a negative or NaN upper bound schedules nothing and leaves
        // _spleenSpawned false, letting a later enable try again.
        if (!(spawnTimer.y >= 0)) return;
        for (int i = 0; i < numberOfSpleensToSpawn; i++)
        {
            // Each sprite gets its own delay; e.g. spawnTimer (0.5, 1.5) may give 1.2 s.
            // biggestSpawnDelay keeps the largest delay and is never lowered.
            var spawnTime = Random.Range(spawnTimer.x, spawnTimer.y);
            Invoke(nameof(SpawnSpleenMesh), spawnTime);
            if (biggestSpawnDelay < spawnTime) biggestSpawnDelay = spawnTime;
        }
        _spleenSpawned = true;
    }

    private void SpawnSpleenMesh()
    {
        var angle = GetRandomAngle();
        var spleenTransform = new GameObject("Spleen Transform", typeof(SpriteRenderer)).transform;
        // worldPositionStays false puts the sprite at this object's origin with identity local
        // rotation and unit scale. The layer is copied so the same cameras draw it.
        spleenTransform.SetParent(transform, false);
        spleenTransform.gameObject.layer = transform.gameObject.layer;
        var spriteRenderer = spleenTransform.GetComponent<SpriteRenderer>();
        spriteRenderer.material = spleenMaterial;
        spriteRenderer.sprite = sprites[Random.Range(0, sprites.Count)];
        // An integer range of 0 to 2 yields 0 or 1, so about half of the sprites are mirrored.
        spriteRenderer.flipX = Random.Range(0, 2) > 0;
        StartCoroutine(SpleenAppear(spleenTransform));
        _spleenTransforms.Add(new SpleenInstance(spleenTransform, angle));
    }

    /// <summary>
    /// Raises _FadeIn and scale together by time / fadeInTime; e.g. 0.5 after 0.75 s of a 1.5 s
    /// fade. Reading spriteRenderer.material gives each sprite its own material instance, so each
    /// sprite fades on its own. With fadeInTime 0 the loop never runs.
    /// </summary>
    private IEnumerator SpleenAppear(Transform spleen)
    {
        var spriteRenderer = spleen.GetComponent<SpriteRenderer>();
        var originalScale = spleen.localScale;
        float time = 0;
        while (time < fadeInTime)
        {
            var lerpValue = time / fadeInTime;
            spriteRenderer.material.SetFloat("_FadeIn", lerpValue);
            spleen.localScale = originalScale * lerpValue;
            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        yield return null;
    }

    private List<IEnumerator> _eraseSpleensCoroutines = new List<IEnumerator>();
    public void EraseSpleens()
    {
        // Starts one fade-out per recorded sprite, then schedules destruction of the object.
        // Sprites whose delayed spawn has not fired yet are not in the list.
        foreach (var coroutine in _spleenTransforms.Select(SpleenDisappear).Where(coroutine => !_eraseSpleensCoroutines.Contains(coroutine)))
        {
            _eraseSpleensCoroutines.Add(coroutine);
            StartCoroutine(coroutine);
        }

        StartCoroutine(DestroyThisObject());
    }

    /// <summary>
    /// Runs the fade-in in reverse, shrinking from the scale the sprite has when erasing starts
    /// down to zero.
    /// </summary>
    private IEnumerator SpleenDisappear(SpleenInstance spleen)
    {
        var spriteRenderer = spleen.transform.GetComponent<SpriteRenderer>();
        var originalScale = spleen.transform.localScale;
        float time = 0;
        while (time < fadeInTime)
        {
            var lerpValue = time / fadeInTime;
            spriteRenderer.material.SetFloat("_FadeIn", Mathf.Lerp(1, 0, lerpValue));
            spleen.transform.localScale = Vector3.Lerp(originalScale, Vector3.zero, lerpValue);
            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
    }

    private IEnumerator DestroyThisObject()
    {
        // Waits 10% longer than a fade, e.g. 1.65 s for 1.5 s, so the fade-outs end before every
        // coroutine is stopped and the object, sprites included, is destroyed.
        yield return new WaitForSeconds(fadeInTime * 1.1f);
        StopAllCoroutines();
        Destroy(gameObject);
    }

    private void Update()
    {
        var cameraForward = _cameraTransform.forward;
        foreach (var spleen in _spleenTransforms)
        {
            // Each sprite's forward is set opposite the camera's forward. Its up is the camera's
            // up rolled by the sprite's fixed angle about the view axis.
            Vector3 targetUp = Quaternion.AngleAxis(spleen.spawnAngle, cameraForward) * _cameraTransform.up;
            spleen.transform.LookAt(spleen.transform.position - cameraForward, targetUp);
        }
        // The inspector toggle triggers EraseSpleens once and then clears itself.
        if (!eraseSpleensToggle) return;
        EraseSpleens();
        eraseSpleensToggle = false;
    }

    /// <summary>
    /// When inverted, both outer ranges are drawn and a coin flip picks one, so each side is
    /// equally likely whatever its width. E.g. the default range gives [-180, -22.5] or [22.5,
    /// 180].
    /// </summary>
    private float GetRandomAngle()
    {
        if (!invertRange)
        {
            return Random.Range(rotationRange.x, rotationRange.y);
        }

        float[] potentialAngleRange =
            {Random.Range(-180, rotationRange.x), Random.Range(rotationRange.y, 180)};
        return potentialAngleRange[Random.Range(0, 2)];
    }
    
    private void OnDrawGizmos()
    {
        // The drawn arc starts at rotationRange.x and spans y - x. When inverted, it starts at y
        // and spans the rest of the circle. For the default range that is 45° from -22.5, or 315°
        // from 22.5.
        float displayAngle = rotationRange.y - rotationRange.x;
        float displayRotationRange = rotationRange.x;
        if (invertRange)
        {
            displayAngle = 360 - displayAngle;
            displayRotationRange = rotationRange.y;
        }
        var drawCameraTransform = cameraTransformOverride;
        if (cameraTransformOverride == null && Camera.main != null) drawCameraTransform = Camera.main.transform;
        Vector3 cameraForward = drawCameraTransform.forward;
        Vector3 upVector = drawCameraTransform.up;
        upVector = Quaternion.AngleAxis(displayRotationRange, cameraForward) * upVector;
        
        Vector3 gizmosPosition = transform.position;
        
        var scale = transform.localScale.magnitude;
        
        Gizmos.color = eraseSpleensToggle? Color.yellow : Color.white;
        GizmoUtils.DrawAngle(gizmosPosition, 
            cameraForward, 
            upVector, 
            scale, 
            displayAngle, arrowRadius: 0.3f, arrowHeadLength: 0f);

        if (_spleenTransforms.Count < 1) return;
        foreach (var spleen in _spleenTransforms)
        {
            var spleenTransform = spleen.transform;
            var spleenPosition = spleenTransform.position;
            Gizmos.color = Color.green;
            Gizmos.DrawLine(spleenPosition, spleenPosition + spleenTransform.up);
        }
    }
    
    /// <summary>
    /// Pairs a spawned sprite with the roll angle chosen for it at spawn.
    /// </summary>
    private class SpleenInstance
    {
        public readonly Transform transform;
        public readonly float spawnAngle;

        public SpleenInstance(Transform transform, float spawnAngle)
        {
            this.transform = transform;
            this.spawnAngle = spawnAngle;
        }
    }
}
