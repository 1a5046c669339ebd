/*
 * Lets the player wipe a dirt overlay off a UI image by dragging the mouse, lowering the alpha of
 * pixels in a private copy of the overlay texture. Awake copies the assigned texture into two
 * pixel arrays, one kept as the starting state for resets and one that gets edited, and Start then
 * maps the cleaning area onto inclusive texture pixel bounds. Each frame Update turns the mouse
 * position into a texture pixel and stamps a circular brush along the path from the previous
 * pixel. Texture uploads are throttled by applyInterval, and after each upload the share of
 * near-transparent pixels decides whether the game controller is told to end the minigame.
 */
using UnityEngine;
using UnityEngine.UI;

public class WindowCleaningMinigame : MonoBehaviour, IMinigameResettable
{
    [Header("UI")]
    [SerializeField] private RawImage dirtyOverlayImage;
    [SerializeField] private RectTransform drawRect;
    [SerializeField] private RectTransform cleaningAreaRect; // zone limitation (UI)
    /// <summary>
    /// Alpha in 0 to 1 that the brush fades pixels toward; StampCircle converts it to a byte
    /// clamped to 0..255 and leaves pixels already at or below it untouched.
    /// </summary>
    [SerializeField, Min(0)] private float targetAlpha = 0f;

    [Header("Brush")]
    [SerializeField, Min(1)] private int brushRadiusPixels = 28;
    [SerializeField] private bool requireLeftMouseHold = true;
    /// <summary>
    /// Fraction of the remaining gap to the target closed by one stamp: alpha 200 toward 0 at 0.25
    /// becomes 150.
    /// </summary>
    [SerializeField, Range(0.01f, 1f)] private float eraseStrengthPerStamp = 0.25f;
    /// <summary>
    /// Minimum unscaled seconds between GPU uploads; 0 uploads on every frame that has changes.
    /// </summary>
    [SerializeField, Min(0f)] private float applyInterval = 0.02f;

    [Header("Auto Exit")]
    [SerializeField] private bool autoExitOnClear = true;
    [SerializeField, Range(0f, 1f)] private float autoExitClearPercent = 0.95f;
    /// <summary>
    /// Converted to a byte in TryAutoComplete: 0.02 gives round(5.1) = 5, so pixels with alpha 5 or
    /// lower count as cleaned.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float clearedAlphaThreshold = 0.02f;

    private Texture2D workingTexture;
    /// <summary>
    /// Snapshot of the starting pixels, used only to restore the working array in
    /// ResetMinigameState.
    /// </summary>
    private Color32[] originalPixels;
    /// <summary>
    /// Working pixel array, row-major with index y * width + x, edited on the CPU and pushed to
    /// workingTexture by FlushIfNeeded.
    /// </summary>
    private Color32[] pixels;
    private Vector2Int[] brushOffsets;

    /// <summary>
    /// Null means the next stamp is a single circle; it is cleared whenever the stroke breaks so no
    /// line is drawn across a gap.
    /// </summary>
    private Vector2Int? lastPixel;
    private float nextApplyTime;
    /// <summary>
    /// Set when any pixel alpha changes and cleared after an upload.
    /// </summary>
    private bool dirty;
    private Canvas parentCanvas;

    /// <summary>
    /// Inclusive pixel bounds of the cleaning area; both stamping and mouse picking reject pixels
    /// outside them.
    /// </summary>
    private int allowedMinX;
    private int allowedMaxX;
    private int allowedMinY;
    private int allowedMaxY;


    private void Awake()
    {
        AutoAssign();
        BuildTexture();
        // Returns early if BuildTexture failed; otherwise re-uploads the untouched pixels and
        // clears stroke state.
        ResetMinigameState();
    }

    private void Start()
    {
        // Needs workingTexture from Awake because the bounds are in texture pixel coordinates;
        // without it the fallback sets all bounds to zero.
        RecalculateCleaningAreaBounds();
    }

    private void Update()
    {
        // Releasing the button ends the stroke, but FlushIfNeeded still runs so changes held back
        // by the throttle are uploaded later.
        if (requireLeftMouseHold && !Input.GetMouseButton(0))
        {
            lastPixel = null;
            FlushIfNeeded();
            return;
        }

        if (!TryGetPixelFromMouse(out Vector2Int pixel))
        {
            lastPixel = null;
            FlushIfNeeded();
            return;
        }

        // Stamp reads lastPixel to interpolate from the previous position, so it must run before
        // lastPixel is overwritten.
        Stamp(pixel);
        lastPixel = pixel;
        FlushIfNeeded();
    }

    public void CompleteMinigame()
    {
        if (GameConroller.Instance != null)
            GameConroller.Instance.EndWindowCleaning();
    }

    public void ResetMinigameState()
    {
        if (workingTexture == null || originalPixels == null || pixels == null)
            return;

        System.Array.Copy(originalPixels, pixels, originalPixels.Length);
        workingTexture.SetPixels32(pixels);
        workingTexture.Apply(updateMipmaps: false);

        dirty = false;
        nextApplyTime = 0f;
        lastPixel = null;
    }

    private void AutoAssign()
    {
        if (dirtyOverlayImage == null)
            dirtyOverlayImage = GetComponent<RawImage>();

        if (drawRect == null && dirtyOverlayImage != null)
            drawRect = dirtyOverlayImage.rectTransform;

        if (cleaningAreaRect == null)
            cleaningAreaRect = drawRect;

        if (drawRect != null)
            parentCanvas = drawRect.GetComponentInParent<Canvas>();
    }

    private void BuildTexture()
    {
        if (dirtyOverlayImage == null || drawRect == null)
        {
            Debug.LogWarning("WindowCleaningMinigame: assign Dirty Overlay Image / Draw Rect.");
            return;
        }

        Texture2D source = dirtyOverlayImage.texture as Texture2D;
        if (source == null)
        {
            Debug.LogWarning("WindowCleaningMinigame: RawImage.texture must be Texture2D.");
            return;
        }

        int width = Mathf.Max(1, source.width);
        int height = Mathf.Max(1, source.height);

        workingTexture = new Texture2D(width, height, TextureFormat.RGBA32, false)
        {
            filterMode = source.filterMode,
            wrapMode = TextureWrapMode.Clamp
        };

        // Goes through a render texture blit, so the source pixels can be read even if the source
        // texture is not marked readable.
        Color32[] sourcePixels = CopyTexturePixelsReadable(source, width, height);
        pixels = new Color32[sourcePixels.Length];
        originalPixels = new Color32[sourcePixels.Length];
        System.Array.Copy(sourcePixels, pixels, sourcePixels.Length);
        System.Array.Copy(sourcePixels, originalPixels, sourcePixels.Length);

        workingTexture.SetPixels32(pixels);
        workingTexture.Apply(updateMipmaps: false);

        // The overlay now displays the working texture, so every later upload changes what the
        // player sees.
        dirtyOverlayImage.texture = workingTexture;
        brushOffsets = BuildBrushOffsets(brushRadiusPixels);
    }

    private void RecalculateCleaningAreaBounds()
    {
        if (drawRect == null || cleaningAreaRect == null || workingTexture == null)
        {
            SetFullBoundsFallback();
            return;
        }

        // Projecting all four world corners into drawRect space and taking min and max still gives
        // a box when the area is rotated or scaled.
        Vector3[] corners = new Vector3[4];
        cleaningAreaRect.GetWorldCorners(corners);

        float minLocalX = float.MaxValue;
        float maxLocalX = float.MinValue;
        float minLocalY = float.MaxValue;
        float maxLocalY = float.MinValue;

        for (int i = 0; i < 4; i++)
        {
            Vector3 local = drawRect.InverseTransformPoint(corners[i]);
            minLocalX = Mathf.Min(minLocalX, local.x);
            maxLocalX = Mathf.Max(maxLocalX, local.x);
            minLocalY = Mathf.Min(minLocalY, local.y);
            maxLocalY = Mathf.Max(maxLocalY, local.y);
        }

        Rect rect = drawRect.rect;
        int width = workingTexture.width;
        int height = workingTexture.height;

        // InverseLerp clamps to 0..1, trimming any part of the area outside drawRect; with xMin
        // -100, xMax 100 and local x -50 this gives 0.25.
        float nMinX = Mathf.InverseLerp(rect.xMin, rect.xMax, minLocalX);
        float nMaxX = Mathf.InverseLerp(rect.xMin, rect.xMax, maxLocalX);
        float nMinY = Mathf.InverseLerp(rect.yMin, rect.yMax, minLocalY);
        float nMaxY = Mathf.InverseLerp(rect.yMin, rect.yMax, maxLocalY);

        // Floor on the minimum and Ceil on the maximum round the range outward; 0.25 on a 256-wide
        // texture gives floor(63.75) = 63.
        allowedMinX = Mathf.Clamp(Mathf.FloorToInt(nMinX * (width - 1)), 0, width - 1);
        allowedMaxX = Mathf.Clamp(Mathf.CeilToInt(nMaxX * (width - 1)), 0, width - 1);
        allowedMinY = Mathf.Clamp(Mathf.FloorToInt(nMinY * (height - 1)), 0, height - 1);
        allowedMaxY = Mathf.Clamp(Mathf.CeilToInt(nMaxY * (height - 1)), 0, height - 1);

        // A degenerate or inverted result falls back to allowing the whole texture.
        if (allowedMinX > allowedMaxX || allowedMinY > allowedMaxY)
            SetFullBoundsFallback();
    }

    private bool TryGetPixelFromMouse(out Vector2Int pixel)
    {
        pixel = default;

        if (drawRect == null || workingTexture == null)
            return false;

        Camera eventCamera = GetEventCamera();
        // Returns false when the screen point cannot be projected onto the rectangle's plane.
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(drawRect, Input.mousePosition, eventCamera, out Vector2 localPoint))
            return false;

        Rect rect = drawRect.rect;
        if (!rect.Contains(localPoint))
            return false;

        float u = Mathf.InverseLerp(rect.xMin, rect.xMax, localPoint.x);
        float v = Mathf.InverseLerp(rect.yMin, rect.yMax, localPoint.y);

        // Rounds to the nearest pixel: u = 0.25 on a 256-wide texture gives 63.75, so x = 64.
        int x = Mathf.Clamp(Mathf.RoundToInt(u * (workingTexture.width - 1)), 0, workingTexture.width - 1);
        int y = Mathf.Clamp(Mathf.RoundToInt(v * (workingTexture.height - 1)), 0, workingTexture.height - 1);

        // A press outside the cleaning area is ignored and, through Update, breaks the stroke.
        if (x < allowedMinX || x > allowedMaxX || y < allowedMinY || y > allowedMaxY)
            return false;

        pixel = new Vector2Int(x, y);
        return true;
    }

    private void Stamp(Vector2Int current)
    {
        // Rebuilds the disc if BuildTexture returned before creating it.
        if (brushOffsets == null || brushOffsets.Length == 0)
            brushOffsets = BuildBrushOffsets(brushRadiusPixels);

        if (!lastPixel.HasValue)
        {
            StampCircle(current.x, current.y);
            return;
        }

        float distance = Vector2.Distance(lastPixel.Value, current);
        // Stamps are spaced about half a radius apart: a 70-pixel jump with radius 28 gives
        // spacing 14 and 5 steps, and the loop stamps 6 times, both endpoints included.
        int steps = Mathf.Max(1, Mathf.CeilToInt(distance / Mathf.Max(1f, brushRadiusPixels * 0.5f)));

        for (int i = 0; i <= steps; i++)
        {
            float t = i / (float)steps;
            int x = Mathf.RoundToInt(Mathf.Lerp(lastPixel.Value.x, current.x, t));
            int y = Mathf.RoundToInt(Mathf.Lerp(lastPixel.Value.y, current.y, t));
            StampCircle(x, y);
        }
    }

    private void StampCircle(int centerX, int centerY)
    {
        byte targetByte = (byte)Mathf.Clamp(Mathf.RoundToInt(targetAlpha * 255f), 0, 255);
        int width = workingTexture.width;

        for (int i = 0; i < brushOffsets.Length; i++)
        {
            int x = centerX + brushOffsets[i].x;
            int y = centerY + brushOffsets[i].y;

            // Clipping to the allowed bounds also keeps the array index within the texture.
            if (x < allowedMinX || x > allowedMaxX || y < allowedMinY || y > allowedMaxY)
                continue;

            int index = y * width + x;
            if (pixels[index].a <= targetByte)
                continue;

            byte previousAlpha = pixels[index].a;
            byte cleaned = (byte)Mathf.RoundToInt(Mathf.Lerp(previousAlpha, targetByte, eraseStrengthPerStamp));
            // Rounding can stall progress: alpha 1 toward 0 at 0.25 lerps to 0.75, which rounds
            // back to 1, so it is forced one step lower, never going below the target.
            if (cleaned >= previousAlpha)
                cleaned = (byte)Mathf.Max(targetByte, previousAlpha - 1);

            pixels[index].a = cleaned;
            dirty = true;
        }
    }

    private void FlushIfNeeded()
    {
        if (!dirty || workingTexture == null)
            return;

        // Skipped changes stay pending with dirty still set until a later frame calls this after
        // the interval.
        if (applyInterval > 0f && Time.unscaledTime < nextApplyTime)
            return;

        workingTexture.SetPixels32(pixels);
        workingTexture.Apply(updateMipmaps: false);

        dirty = false;
        nextApplyTime = Time.unscaledTime + applyInterval;

        // Checked only after an upload, which bounds how often the full-array scan runs.
        TryAutoComplete();
    }

    private static Color32[] CopyTexturePixelsReadable(Texture2D source, int width, int height)
    {
        // The temporary render texture is released and the previously active target restored
        // before returning.
        RenderTexture rt = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32);
        Graphics.Blit(source, rt);

        RenderTexture prev = RenderTexture.active;
        RenderTexture.active = rt;

        Texture2D readable = new Texture2D(width, height, TextureFormat.RGBA32, false);
        readable.filterMode = FilterMode.Point;
        readable.wrapMode = TextureWrapMode.Clamp;
        readable.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        readable.Apply(updateMipmaps: false);

        RenderTexture.active = prev;
        RenderTexture.ReleaseTemporary(rt);

        Color32[] result = readable.GetPixels32();
        // Only the pixel array is needed, so the intermediate texture is destroyed.
        Object.Destroy(readable);
        return result;
    }

    private static Vector2Int[] BuildBrushOffsets(int radius)
    {
        radius = Mathf.Max(1, radius);
        // Keeps offsets with x*x + y*y <= r*r; radius 1 yields 5 offsets, the center and its four
        // neighbours.
        int r2 = radius * radius;
        System.Collections.Generic.List<Vector2Int> offsets = new System.Collections.Generic.List<Vector2Int>((radius * 2 + 1) * (radius * 2 + 1));

        for (int y = -radius; y <= radius; y++)
        {
            for (int x = -radius; x <= radius; x++)
            {
                if (x * x + y * y <= r2)
                    offsets.Add(new Vector2Int(x, y));
            }
        }

        return offsets.ToArray();
    }

    private void TryAutoComplete()
    {
        if (!autoExitOnClear || pixels == null || pixels.Length == 0)
            return;

        int cleanedAlphaThreshold = Mathf.Clamp(Mathf.RoundToInt(clearedAlphaThreshold * 255f), 0, 255);
        int cleanedPixelCount = 0;

        // Counts over the whole texture, pixels outside the cleaning area included, and pixels
        // that started at low alpha count as cleaned.
        for (int i = 0; i < pixels.Length; i++)
        {
            if (pixels[i].a <= cleanedAlphaThreshold)
                cleanedPixelCount++;
        }

        // 9,800 cleaned out of 10,000 gives 0.98, which meets the default 0.95.
        float cleanedRatio = cleanedPixelCount / (float)pixels.Length;
        if (cleanedRatio >= autoExitClearPercent)
            CompleteMinigame();
    }

    private Camera GetEventCamera()
    {
        // Screen Space Overlay canvases convert screen points with a null camera.
        if (parentCanvas == null || parentCanvas.renderMode == RenderMode.ScreenSpaceOverlay)
            return null;

        return parentCanvas.worldCamera;
    }

    private void SetFullBoundsFallback()
    {
        // With no texture, the bounds collapse to pixel (0, 0).
        if (workingTexture == null)
        {
            allowedMinX = 0;
            allowedMaxX = 0;
            allowedMinY = 0;
            allowedMaxY = 0;
            return;
        }

        allowedMinX = 0;
        allowedMaxX = workingTexture.width - 1;
        allowedMinY = 0;
        allowedMaxY = workingTexture.height - 1;
    }
}
