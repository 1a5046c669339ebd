/*
 * Lets the left mouse button paint onto a CPU-side Color32 buffer that backs a texture shown in a
 * RawImage. Each frame, Update maps the pointer to a texture pixel and stamps a circular brush,
 * either once or along a line from the previous pixel. It records the changed pixels as an
 * inclusive bounding rectangle, then copies only that rectangle into the texture and applies it,
 * at most once per applyInterval. The start and end of a stroke, and ClearDrawing, upload at once
 * without waiting. AppliedRevision goes up after each Apply, so outside code has a counter that
 * changes whenever the texture content was pushed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Drawing
{
    public class UIDrawingCanvas : MonoBehaviour, IMinigameResettable
    {
        [Header("Canvas")]
        [SerializeField] private RectTransform drawingArea;
        [SerializeField] private RawImage drawingImage;
        [SerializeField] private int textureWidth = 1024;
        [SerializeField] private int textureHeight = 1024;
        private Texture2D drawingTexture;
        /// <summary>
        /// A fully transparent template of width*height pixels that is copied over pixelBuffer
        /// whenever the drawing is cleared.
        /// </summary>
        private Color32[] clearPixels;
        /// <summary>
        /// Row-major pixels at index y*textureWidth+x, with y counted up from the bottom of the
        /// area. A change here reaches the texture only after UploadDirtyRegion and Apply.
        /// </summary>
        private Color32[] pixelBuffer;
        /// <summary>
        /// Scratch array that holds the dirty rectangle's rows packed back to back. It is sized to
        /// the whole texture at start, so it never has to grow later.
        /// </summary>
        private Color32[] uploadRegionBuffer;
        /// <summary>
        /// Null means the current stroke has no previous point yet, so the next paint stamps a
        /// single circle instead of a line.
        /// </summary>
        private Vector2Int? lastPixelPos;
        private Canvas parentCanvas;
        private bool textureDirty;
        private float nextApplyTime;
        private Vector2Int[] cachedBrushOffsets;
        /// <summary>
        /// The value -1 matches no radius, so the first GetBrushOffsets call always builds the
        /// table.
        /// </summary>
        private int cachedBrushRadius = -1;
        /// <summary>
        /// Inclusive dirty bounds. After ResetDirtyBounds, min is int.MaxValue and max is
        /// int.MinValue, which marks the region as empty.
        /// </summary>
        private int dirtyMinX;
        private int dirtyMaxX;
        private int dirtyMinY;
        private int dirtyMaxY;
        private int appliedRevision;

        [Header("Brush")]
        [SerializeField] private Color brushColor = Color.red;
        [SerializeField, Min(1)] private int brushRadius = 6;
        [SerializeField] private bool drawSmoothLine = true;
        /// <summary>
        /// Compared as a square against the integer pixel delta. At 1, any move of one pixel or
        /// more paints, while a held pointer that does not move paints only its first stamp.
        /// </summary>
        [SerializeField, Min(0f)] private float minPaintDistancePixels = 1f;
        [SerializeField, Min(0.5f)] private float lineStampSpacingPixels = 2.5f;
        /// <summary>
        /// Measured in unscaled seconds, so uploads go on while timeScale is 0. A value of 0
        /// uploads on every frame that has changes.
        /// </summary>
        [SerializeField, Min(0f)] private float applyInterval = 0.016f;

        public Texture2D DrawingTexture => drawingTexture;
        /// <summary>
        /// Returns the live array itself, which may hold strokes not yet uploaded to
        /// DrawingTexture.
        /// </summary>
        public Color32[] PixelBuffer => pixelBuffer;
        public int AppliedRevision => appliedRevision;
        public Color BrushColor { get => brushColor; set => brushColor = value; }

        private void Awake()
        {
            // Runs before InitializeTexture so that drawingImage is found in time to receive the
            // new texture.
            TryAutoAssignReferences();
            InitializeTexture();
        }

        private void Update()
        {
            if (drawingTexture == null || drawingArea == null)
            {
                return;
            }

            // Painting before flushing lets pixels painted this frame be uploaded in the same
            // frame when the interval allows.
            HandlePointerStroke();
            FlushTextureIfDirty();
        }

        public void ClearDrawing()
        {
            if (drawingTexture == null)
            {
                return;
            }

            // Every pixel changes here, so the whole buffer is uploaded instead of a dirty region.
            System.Array.Copy(clearPixels, pixelBuffer, clearPixels.Length);
            drawingTexture.SetPixels32(pixelBuffer);
            drawingTexture.Apply(false);
            appliedRevision++;
            ResetStrokeState();
            textureDirty = false;
            ResetDirtyBounds();
        }

        public void ResetMinigameState()
        {
            ClearDrawing();
        }

        private void HandlePointerStroke()
        {
            // Starting fresh keeps the first point of a new press from being joined to the last
            // point of the previous stroke.
            if (IsPointerPressedDown())
            {
                ResetStrokeState();
            }

            // If the pointer leaves the area while held, lastPixelPos keeps the last inside pixel,
            // so on re-entry a line is drawn from that pixel to the entry point. A press and
            // release in the same frame paints one stamp that the release uploads at once.
            if (IsPointerHeld() && TryGetPixelFromMouse(out Vector2Int currentPixel))
            {
                PaintAt(currentPixel);
                lastPixelPos = currentPixel;
            }

            if (IsPointerReleased())
            {
                ResetStrokeState();
            }
        }

        private void PaintAt(Vector2Int currentPixel)
        {
            if (lastPixelPos.HasValue)
            {
                Vector2Int delta = currentPixel - lastPixelPos.Value;
                // Example: with minPaintDistancePixels 3, a move of (2,2) has a square of 8, which
                // is below 9, so nothing is painted.
                if (delta.sqrMagnitude < minPaintDistancePixels * minPaintDistancePixels)
                {
                    return;
                }
            }

            // The first point of a stroke has no previous pixel, so it always gets a single
            // circle.
            if (drawSmoothLine && lastPixelPos.HasValue)
            {
                DrawLine(lastPixelPos.Value, currentPixel, brushRadius, brushColor);
            }
            else
            {
                DrawCircle(currentPixel.x, currentPixel.y, brushRadius, brushColor);
            }

        }

        private void FlushTextureIfDirty()
        {
            if (!textureDirty)
            {
                return;
            }

            // With 0.016, changes reach the texture at most about once every 16 ms. Pixels painted
            // in between stay pending in pixelBuffer.
            if (applyInterval > 0f && Time.unscaledTime < nextApplyTime)
            {
                return;
            }

            UploadDirtyRegion();
            drawingTexture.Apply(false);
            appliedRevision++;
            textureDirty = false;
            ResetDirtyBounds();
            nextApplyTime = Time.unscaledTime + applyInterval;
        }

        /// <summary>
        /// Flushes without checking applyInterval, so a finished stroke appears at once, and clears
        /// lastPixelPos so that the next point starts a new stroke.
        /// </summary>
        private void ResetStrokeState()
        {
            if (textureDirty)
            {
                UploadDirtyRegion();
                drawingTexture.Apply(false);
                appliedRevision++;
                textureDirty = false;
                ResetDirtyBounds();
                nextApplyTime = Time.unscaledTime + applyInterval;
            }

            lastPixelPos = null;
        }

        private void InitializeTexture()
        {
            // RGBA32 matches the Color32 layout used by SetPixels32. Point filtering keeps brush
            // pixels sharp, and with no mipmaps, Apply(false) has no mip levels to rebuild.
            drawingTexture = new Texture2D(textureWidth, textureHeight, TextureFormat.RGBA32, false);
            drawingTexture.filterMode = FilterMode.Point;
            drawingTexture.wrapMode = TextureWrapMode.Clamp;

            clearPixels = new Color32[textureWidth * textureHeight];
            for (int i = 0; i < clearPixels.Length; i++)
            {
                clearPixels[i] = new Color32(0, 0, 0, 0);
            }

            pixelBuffer = new Color32[clearPixels.Length];
            System.Array.Copy(clearPixels, pixelBuffer, clearPixels.Length);
            uploadRegionBuffer = new Color32[clearPixels.Length];
            ResetDirtyBounds();

            drawingTexture.SetPixels32(pixelBuffer);
            drawingTexture.Apply(false);

            if (drawingImage != null)
            {
                drawingImage.texture = drawingTexture;
            }
        }

        private bool TryGetPixelFromMouse(out Vector2Int pixel)
        {
            pixel = default;

            Camera eventCamera = GetCanvasEventCamera();
            // Fails when the screen point cannot be projected onto the plane of the rect.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(drawingArea, GetPointerScreenPosition(), eventCamera, out Vector2 localPoint))
            {
                return false;
            }

            Rect rect = drawingArea.rect;
            if (!rect.Contains(localPoint))
            {
                return false;
            }

            // Y counts from the bottom of the rect, which matches the bottom-left origin of
            // Texture2D. Example at width 1024: the left edge maps to 0, the right edge to 1023,
            // and the centre gives 511.5, which RoundToInt turns into 512.
            float normalizedX = Mathf.InverseLerp(rect.xMin, rect.xMax, localPoint.x);
            float normalizedY = Mathf.InverseLerp(rect.yMin, rect.yMax, localPoint.y);
            int pixelX = Mathf.Clamp(Mathf.RoundToInt(normalizedX * (textureWidth - 1)), 0, textureWidth - 1);
            int pixelY = Mathf.Clamp(Mathf.RoundToInt(normalizedY * (textureHeight - 1)), 0, textureHeight - 1);
            pixel = new Vector2Int(pixelX, pixelY);
            return true;
        }

        private void TryAutoAssignReferences()
        {
            if (drawingImage == null)
            {
                drawingImage = GetComponent<RawImage>();
            }

            if (drawingArea == null && drawingImage != null)
            {
                drawingArea = drawingImage.rectTransform;
            }

            // The parent canvas is needed to pick the event camera used when converting the
            // pointer position.
            if (drawingArea != null)
            {
                parentCanvas = drawingArea.GetComponentInParent<Canvas>();
            }
            else
            {
                parentCanvas = GetComponentInParent<Canvas>();
            }

            if (drawingArea == null)
            {
                Debug.LogWarning("UIDrawingCanvas: Drawing Area is not assigned.");
            }
        }

        private Camera GetCanvasEventCamera()
        {
            if (parentCanvas == null)
            {
                return null;
            }

            // Screen-space overlay canvases need a null camera for
            // ScreenPointToLocalPointInRectangle. Other render modes use the canvas's worldCamera.
            if (parentCanvas.renderMode == RenderMode.ScreenSpaceOverlay)
            {
                return null;
            }

            return parentCanvas.worldCamera;
        }

        private static bool IsPointerPressedDown()
        {
            // All input comes from Mouse.current. Without a mouse, these checks return false and
            // nothing is drawn.
            return Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame;
        }

        private static bool IsPointerHeld()
        {
            return Mouse.current != null && Mouse.current.leftButton.isPressed;
        }

        private static bool IsPointerReleased()
        {
            return Mouse.current != null && Mouse.current.leftButton.wasReleasedThisFrame;
        }

        private static Vector2 GetPointerScreenPosition()
        {
            if (Mouse.current == null)
            {
                return Vector2.zero;
            }

            return Mouse.current.position.ReadValue();
        }

        private void DrawLine(Vector2Int start, Vector2Int end, int radius, Color color)
        {
            float distance = Vector2.Distance(start, end);
            if (distance <= 0.001f)
            {
                DrawCircle(start.x, start.y, radius, color);
                return;
            }

            // Example: a distance of 10 with spacing 2.5 gives 4 steps, so t runs over 0, 0.25,
            // 0.5, 0.75 and 1, giving 5 stamps that include both ends.
            float spacing = Mathf.Max(0.5f, lineStampSpacingPixels);
            int steps = Mathf.Max(1, Mathf.CeilToInt(distance / spacing));

            for (int i = 0; i <= steps; i++)
            {
                float t = i / (float)steps;
                int x = Mathf.RoundToInt(Mathf.Lerp(start.x, end.x, t));
                int y = Mathf.RoundToInt(Mathf.Lerp(start.y, end.y, t));
                DrawCircle(x, y, radius, color);
            }
        }

        private void DrawCircle(int centerX, int centerY, int radius, Color color)
        {
            Vector2Int[] offsets = GetBrushOffsets(radius);
            for (int i = 0; i < offsets.Length; i++)
            {
                int x = centerX + offsets[i].x;
                int y = centerY + offsets[i].y;
                // Each pixel is clipped on its own, so a stamp near an edge paints only the part
                // that lies inside the texture.
                if (x < 0 || y < 0 || x >= textureWidth || y >= textureHeight)
                {
                    continue;
                }

                pixelBuffer[y * textureWidth + x] = color;
                // Set only when at least one pixel falls inside, so a stamp that lies fully off
                // the texture triggers no upload.
                textureDirty = true;
                MarkDirtyPixel(x, y);
            }
        }

        /// <summary>
        /// Builds and caches every offset with dx²+dy² ≤ r². Example: radius 1 gives 5 offsets, the
        /// centre and its four direct neighbours.
        /// </summary>
        private Vector2Int[] GetBrushOffsets(int radius)
        {
            if (radius == cachedBrushRadius && cachedBrushOffsets != null)
            {
                return cachedBrushOffsets;
            }

            int safeRadius = Mathf.Max(1, radius);
            int radiusSquared = safeRadius * safeRadius;
            var offsets = new List<Vector2Int>((safeRadius * 2 + 1) * (safeRadius * 2 + 1));

            for (int dy = -safeRadius; dy <= safeRadius; dy++)
            {
                for (int dx = -safeRadius; dx <= safeRadius; dx++)
                {
                    if (dx * dx + dy * dy > radiusSquared)
                    {
                        continue;
                    }

                    offsets.Add(new Vector2Int(dx, dy));
                }
            }

            cachedBrushOffsets = offsets.ToArray();
            cachedBrushRadius = safeRadius;
            return cachedBrushOffsets;
        }

        private void MarkDirtyPixel(int x, int y)
        {
            if (x < dirtyMinX)
            {
                dirtyMinX = x;
            }
            if (x > dirtyMaxX)
            {
                dirtyMaxX = x;
            }
            if (y < dirtyMinY)
            {
                dirtyMinY = y;
            }
            if (y > dirtyMaxY)
            {
                dirtyMaxY = y;
            }
        }

        private void UploadDirtyRegion()
        {
            // Empty bounds fall back to uploading the whole buffer.
            if (dirtyMinX > dirtyMaxX || dirtyMinY > dirtyMaxY)
            {
                drawingTexture.SetPixels32(pixelBuffer);
                return;
            }

            int regionWidth = dirtyMaxX - dirtyMinX + 1;
            int regionHeight = dirtyMaxY - dirtyMinY + 1;
            int regionSize = regionWidth * regionHeight;
            if (uploadRegionBuffer == null || uploadRegionBuffer.Length < regionSize)
            {
                uploadRegionBuffer = new Color32[regionSize];
            }

            int writeIndex = 0;
            for (int y = dirtyMinY; y <= dirtyMaxY; y++)
            {
                // Example: bounds x 10..12 and y 5..6 copy rows of 3 pixels starting at 5*width+10
                // and then 6*width+10, packed into indices 0..5.
                int sourceRowStart = y * textureWidth + dirtyMinX;
                System.Array.Copy(pixelBuffer, sourceRowStart, uploadRegionBuffer, writeIndex, regionWidth);
                writeIndex += regionWidth;
            }

            // Writes the packed rectangle into mip level 0 at its position in the texture, leaving
            // the other pixels untouched.
            drawingTexture.SetPixels32(dirtyMinX, dirtyMinY, regionWidth, regionHeight, uploadRegionBuffer, 0);
        }

        private void ResetDirtyBounds()
        {
            dirtyMinX = int.MaxValue;
            dirtyMaxX = int.MinValue;
            dirtyMinY = int.MaxValue;
            dirtyMaxY = int.MinValue;
        }
    }
}
