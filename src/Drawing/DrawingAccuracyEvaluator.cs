/*
 * Scores a player's drawing against the alpha shape of a reference image, in one of two modes:
 * tracing the shape's outline, or staying inside its filled area. The reference is resized to the
 * canvas and thresholded on alpha into a filled mask. That mask is reduced to a one-pixel contour
 * and dilated into an accepted-draw area, and a preview of the target is painted into a RawImage.
 * Update, throttled by an unscaled interval, by stroke state and by the canvas revision, calls
 * EvaluateNow, which compares canvas pixels with these masks to produce precision, completion and
 * a combined accuracy. In stay-inside mode, drawing outside the accepted area can trigger an
 * immediate rollback through GameConroller, and ValidateFinishAndHandleRollback applies the pass
 * rules when the player finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace Drawing
{
    /// <summary>
    /// Implements IMinigameResettable so ResetMinigameState can clear scores and throttling state
    /// between rounds, while the built masks and the reference are kept.
    /// </summary>
    public class DrawingAccuracyEvaluator : MonoBehaviour, IMinigameResettable
    {
        /// <summary>
        /// ContourAccuracy scores strokes against a band around the outline; StayInsideReference
        /// scores against the filled area and counts strokes beyond it as outside.
        /// </summary>
        private enum DrawingCheckMode
        {
            ContourAccuracy,
            StayInsideReference
        }

        [Header("Dependencies")]
        [SerializeField] private UIDrawingCanvas drawingCanvas;
        [SerializeField] private RawImage referencePreviewImage;

        [Header("Reference Source")]
        [SerializeField] private Texture2D referencePng;
        /// <summary>
        /// Compared with each reference pixel's alpha scaled to 0..1: with 0.1, a byte alpha of 26
        /// (0.102) counts as filled and 25 (0.098) does not.
        /// </summary>
        [SerializeField, Min(0f)] private float alphaThreshold = 0.1f;
        /// <summary>
        /// Dilation radius used only for the preview image; 0 shows the mask unchanged.
        /// </summary>
        [SerializeField, Min(0)] private int previewContourThicknessPixels = 0;
        [SerializeField] private Color contourPreviewColor = Color.black;

        [Header("Scoring")]
        [SerializeField, Min(0f)] private float evaluateInterval = 0.25f;
        /// <summary>
        /// When false, Update does nothing and scores change only through explicit EvaluateNow or
        /// finish calls.
        /// </summary>
        [SerializeField] private bool evaluateEveryFrame = true;
        [SerializeField] private bool evaluateOnlyWhenCanvasChanged = true;
        /// <summary>
        /// While the left mouse button is held, scoring is deferred and one evaluation runs right
        /// after release.
        /// </summary>
        [SerializeField] private bool skipEvaluationWhileDrawing = true;
        [SerializeField] private DrawingCheckMode checkMode = DrawingCheckMode.ContourAccuracy;
        /// <summary>
        /// Chooses IsDrawnPixel's test: any nonzero alpha, or any nonzero colour channel regardless
        /// of alpha.
        /// </summary>
        [SerializeField] private bool countAnyAlphaAsDrawn = true;
        /// <summary>
        /// Radius of the accepted band around the contour in contour mode; drawn pixels beyond it
        /// lower precision.
        /// </summary>
        [SerializeField, Min(0)] private int contourTolerancePixels = 10;
        /// <summary>
        /// Search radius around each contour pixel when deciding whether the player has covered it.
        /// </summary>
        [SerializeField, Min(0)] private int contourCoverageTolerancePixels = 12;
        /// <summary>
        /// Dilation of the filled area in stay-inside mode; drawing more than this many pixels past
        /// the edge counts as outside.
        /// </summary>
        [SerializeField, Min(0)] private int insideBoundsTolerancePixels = 1;
        /// <summary>
        /// In stay-inside mode, measures completion as outline coverage instead of the share of the
        /// filled area that was painted.
        /// </summary>
        [SerializeField] private bool stayInsideCompletionUsesContourCoverage = true;
        /// <summary>
        /// Precision and coverage weights are divided by their sum, so only their ratio changes the
        /// score.
        /// </summary>
        [SerializeField, Min(0f)] private float precisionWeight = 0.8f;
        [SerializeField, Min(0f)] private float contourCoverageWeight = 0.2f;
        /// <summary>
        /// How strongly low completion scales the score down: 0 ignores completion, 1 multiplies
        /// the score by it fully.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float completionInfluence = 0.85f;

        [Header("Runtime Debug")]
        [SerializeField, Range(0f, 1f)] private float lastAccuracy;
        [SerializeField, Range(0f, 1f)] private float lastPrecision;
        [SerializeField, Range(0f, 1f)] private float lastCompletion;
        /// <summary>
        /// Completion at or above this makes IsCompleted true, which gates finishing and the finish
        /// button.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float completionThreshold = 0.9f;
        /// <summary>
        /// Also gates TriggerRollbackToCheckpoint itself, so out-of-bounds rollbacks need this flag
        /// as well.
        /// </summary>
        [SerializeField] private bool rollbackToCheckpointOnFailedFinish = true;
        /// <summary>
        /// In stay-inside mode, checks every changed frame while drawing and rolls back on the
        /// first pixel outside the accepted area.
        /// </summary>
        [SerializeField] private bool restartImmediatelyOnOutOfBounds = true;
        /// <summary>
        /// Minimum LastAccuracy that lets a completed drawing pass in
        /// ValidateFinishAndHandleRollback.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float minAccuracyToPass = 0.8f;

        /// <summary>
        /// All three masks are row-major with targetWidth × targetHeight entries, matching the
        /// canvas pixel layout; null until a reference is built.
        /// </summary>
        private bool[] contourMask;
        /// <summary>
        /// Where drawing is allowed: the contour dilated by contourTolerancePixels, or the filled
        /// area dilated by insideBoundsTolerancePixels, depending on mode.
        /// </summary>
        private bool[] acceptedDrawMask;
        private bool[] allowedAreaMask;
        private int targetWidth;
        private int targetHeight;
        /// <summary>
        /// Unscaled time after which the next timed evaluation may run.
        /// </summary>
        private float nextEvaluateTime;
        /// <summary>
        /// Set while the mouse is held so one evaluation can run after the stroke ends.
        /// </summary>
        private bool pendingEvaluateAfterStroke;
        /// <summary>
        /// Disk offsets cached for cachedCoverageRadius; the starting value of -1 forces a build on
        /// first use.
        /// </summary>
        private Vector2Int[] coverageOffsets;
        private int cachedCoverageRadius = -1;
        /// <summary>
        /// Canvas revision seen at the last evaluation, compared with AppliedRevision to skip
        /// unchanged frames; reset to -1 with the scores.
        /// </summary>
        private int lastEvaluatedCanvasRevision = -1;

        public float LastAccuracy => lastAccuracy;
        public float LastPrecision => lastPrecision;
        public float LastCompletion => lastCompletion;
        public bool IsCompleted => lastCompletion >= completionThreshold;
        public bool IsStayInsideMode => checkMode == DrawingCheckMode.StayInsideReference;

        private void Awake()
        {
            // Built in both Awake and Start: if the canvas texture is not ready during Awake, the
            // build logs a warning and returns, and Start tries again.
            TryBuildTarget();
        }

        private void Start()
        {
            TryBuildTarget();
        }

        private void Update()
        {
            if (!evaluateEveryFrame)
            {
                return;
            }

            // Stay-inside restart mode: out-of-bounds checks run on every frame while the button
            // is held, instead of waiting for release.
            if (IsStayInsideMode && restartImmediatelyOnOutOfBounds)
            {
                if (Input.GetMouseButton(0))
                {
                    // Marks the stroke so that, with skipEvaluationWhileDrawing on, a full
                    // evaluation runs once the button is released.
                    pendingEvaluateAfterStroke = true;

                    // Masks can still be missing if the earlier builds ran before the canvas was
                    // ready, so they are rebuilt here on demand.
                    if (acceptedDrawMask == null || acceptedDrawMask.Length == 0)
                    {
                        TryBuildTarget();
                    }

                    if (!CanEvaluate())
                    {
                        return;
                    }

                    // Nothing new on the canvas since the last check, so the per-pixel scan is
                    // skipped.
                    if (evaluateOnlyWhenCanvasChanged
                        && drawingCanvas != null
                        && drawingCanvas.AppliedRevision == lastEvaluatedCanvasRevision)
                    {
                        return;
                    }

                    // Only looks for pixels outside the accepted area; precision and completion
                    // are not updated until the full evaluation after release.
                    EvaluateOutOfBoundsOnlyAndRollback();
                    return;
                }
            }

            if (skipEvaluationWhileDrawing)
            {
                // Frames with the button held return before the timer check, so no scoring happens
                // mid-stroke.
                if (Input.GetMouseButton(0))
                {
                    pendingEvaluateAfterStroke = true;
                    return;
                }

                if (pendingEvaluateAfterStroke)
                {
                    EvaluateNow();
                    pendingEvaluateAfterStroke = false;
                    // Restarts the interval so the timed path does not evaluate again straight
                    // after the post-stroke evaluation.
                    nextEvaluateTime = Time.unscaledTime + evaluateInterval;
                    return;
                }
            }

            if (Time.unscaledTime >= nextEvaluateTime)
            {
                if (acceptedDrawMask == null || acceptedDrawMask.Length == 0)
                {
                    TryBuildTarget();
                }

                if (evaluateOnlyWhenCanvasChanged
                    && drawingCanvas != null
                    && drawingCanvas.AppliedRevision == lastEvaluatedCanvasRevision)
                {
                    // The timer still advances on an unchanged canvas, so the revision is
                    // rechecked at most once per interval.
                    nextEvaluateTime = Time.unscaledTime + evaluateInterval;
                    return;
                }

                EvaluateNow();
                nextEvaluateTime = Time.unscaledTime + evaluateInterval;
            }
        }

        /// <summary>
        /// Returns false with a warning for a blank path or a missing file; otherwise decodes the
        /// file through LoadReferenceFromPngBytes.
        /// </summary>
        public bool LoadReferenceFromFile(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                Debug.LogWarning($"Reference PNG not found: {filePath}");
                return false;
            }

            byte[] bytes = File.ReadAllBytes(filePath);
            return LoadReferenceFromPngBytes(bytes);
        }

        public bool LoadReferenceFromPngBytes(byte[] pngBytes)
        {
            if (pngBytes == null || pngBytes.Length == 0)
            {
                Debug.LogWarning("PNG byte array is empty.");
                return false;
            }

            // LoadImage resizes this 2×2 placeholder to the decoded image's dimensions and fills
            // it.
            Texture2D loaded = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            bool loadedOk = loaded.LoadImage(pngBytes, false);
            if (!loadedOk)
            {
                Debug.LogWarning("Unable to decode PNG bytes.");
                return false;
            }

            // The decoded texture replaces the serialized reference, and the masks and preview are
            // rebuilt at once.
            referencePng = loaded;
            TryBuildTarget();
            return true;
        }

        /// <summary>
        /// Returns 0 and leaves the stored scores untouched when masks are missing or the canvas
        /// size differs from the mask size. Precision is the share of drawn pixels inside the
        /// accepted area; completion depends on the mode.
        /// </summary>
        public float EvaluateNow()
        {
            if (!CanEvaluate())
            {
                return 0f;
            }

            Color32[] drawnPixels = GetDrawnPixels();

            float precision;
            float completion;
            if (checkMode == DrawingCheckMode.StayInsideReference)
            {
                EvaluateInsideBoundsStatistics(
                    drawnPixels,
                    out int allowedPixelCount,
                    out int insideDrawnCount,
                    out int drawnCount,
                    out int outsideDrawnCount);

                // For example, 200 drawn pixels with 20 outside give precision 0.9; an empty
                // canvas gives 0.
                precision = drawnCount <= 0
                    ? 0f
                    : (float)(drawnCount - outsideDrawnCount) / drawnCount;

                if (stayInsideCompletionUsesContourCoverage)
                {
                    EvaluateContourCoverageOnly(
                        drawnPixels,
                        out int contourPixelCount,
                        out int contourCoveredCount);

                    completion = contourPixelCount <= 0
                        ? 0f
                        : (float)contourCoveredCount / contourPixelCount;
                }
                else
                {
                    completion = allowedPixelCount <= 0
                        ? 0f
                        : (float)insideDrawnCount / allowedPixelCount;
                }

                // Rollback also happens during a normal evaluation whenever any drawn pixel lies
                // outside the accepted area.
                if (restartImmediatelyOnOutOfBounds && outsideDrawnCount > 0)
                {
                    TriggerRollbackToCheckpoint();
                }
            }
            else
            {
                EvaluatePixelStatistics(
                    drawnPixels,
                    out int contourPixelCount,
                    out int contourCoveredCount,
                    out int drawnCount,
                    out int outsideDrawnCount);

                precision = drawnCount <= 0 ? 0f : (float)(drawnCount - outsideDrawnCount) / drawnCount;
                completion = contourPixelCount <= 0 ? 0f : (float)contourCoveredCount / contourPixelCount;
            }

            lastPrecision = precision;
            lastCompletion = completion;

            // The floor avoids dividing by zero when both weights are 0, which then yields a score
            // of 0.
            float totalWeight = Mathf.Max(precisionWeight + contourCoverageWeight, 0.0001f);
            float weightedScore = (precision * precisionWeight + completion * contourCoverageWeight) / totalWeight;
            // With precision 0.9, completion 0.5, weights 0.8 and 0.2 and influence 0.85: the
            // weighted score is (0.72 + 0.1) / 1.0 = 0.82, the factor is Lerp(1, 0.5, 0.85) =
            // 0.575, and accuracy is 0.4715.
            float completionFactor = Mathf.Lerp(1f, completion, completionInfluence);
            lastAccuracy = weightedScore * completionFactor;

            if (drawingCanvas != null)
            {
                // Recording the revision lets Update skip later evaluations until the canvas
                // changes.
                lastEvaluatedCanvasRevision = drawingCanvas.AppliedRevision;
            }

            return lastAccuracy;
        }

        /// <summary>
        /// Runs a fresh evaluation and returns whether the drawing may finish. An incomplete
        /// drawing returns false without rollback; a completed one below minAccuracyToPass returns
        /// false and may roll back.
        /// </summary>
        public bool ValidateFinishAndHandleRollback()
        {
            // In stay-inside restart mode, out-of-bounds drawing is handled by the rollback inside
            // EvaluateNow, so finishing returns true here whatever the scores are.
            if (IsStayInsideMode && restartImmediatelyOnOutOfBounds)
            {
                EvaluateNow();
                return true;
            }

            EvaluateNow();

            if (!IsCompleted)
            {
                return false;
            }

            if (lastAccuracy >= minAccuracyToPass)
            {
                return true;
            }

            if (rollbackToCheckpointOnFailedFinish)
            {
                TriggerRollbackToCheckpoint();
            }

            return false;
        }

        /// <summary>
        /// Clears scores and throttling state so the next timed Update evaluates at once.
        /// </summary>
        public void ResetMinigameState()
        {
            lastAccuracy = 0f;
            lastPrecision = 0f;
            lastCompletion = 0f;
            nextEvaluateTime = 0f;
            pendingEvaluateAfterStroke = false;
            lastEvaluatedCanvasRevision = -1;
        }

        /// <summary>
        /// Does nothing unless rollbackToCheckpointOnFailedFinish is set; otherwise asks
        /// GameConroller to fail the current stage, or logs a warning when no instance exists.
        /// </summary>
        private void TriggerRollbackToCheckpoint()
        {
            if (!rollbackToCheckpointOnFailedFinish)
            {
                return;
            }

            if (GameConroller.Instance != null)
            {
                GameConroller.Instance.FailCurrentStage();
            }
            else
            {
                Debug.LogWarning("GameConroller.Instance is null. Rollback was not triggered.");
            }
        }

        /// <summary>
        /// Stops at the first drawn pixel outside acceptedDrawMask and triggers one rollback; the
        /// revision is recorded either way, so the same canvas state is not scanned again.
        /// </summary>
        private void EvaluateOutOfBoundsOnlyAndRollback()
        {
            Color32[] drawnPixels = GetDrawnPixels();

            // Bounded by the shorter array, because the pixel buffer and the mask come from
            // different sources.
            int count = Mathf.Min(drawnPixels.Length, acceptedDrawMask.Length);
            for (int i = 0; i < count; i++)
            {
                if (acceptedDrawMask[i])
                {
                    continue;
                }

                if (!IsDrawnPixel(drawnPixels[i]))
                {
                    continue;
                }

                TriggerRollbackToCheckpoint();
                break;
            }

            if (drawingCanvas != null)
            {
                lastEvaluatedCanvasRevision = drawingCanvas.AppliedRevision;
            }
        }

        private Color32[] GetDrawnPixels()
        {
            // Prefers the canvas's pixel buffer and reads the texture only when that buffer is
            // null or empty.
            Color32[] drawnPixels = drawingCanvas.PixelBuffer;
            if (drawnPixels == null || drawnPixels.Length == 0)
            {
                drawnPixels = drawingCanvas.DrawingTexture.GetPixels32();
            }

            return drawnPixels;
        }

        /// <summary>
        /// One pass for contour mode: counts contour pixels and those with a drawn pixel within
        /// contourCoverageTolerancePixels, plus all drawn pixels and those outside
        /// acceptedDrawMask.
        /// </summary>
        private void EvaluatePixelStatistics(
            Color32[] drawnPixels,
            out int contourPixelCount,
            out int contourCoveredCount,
            out int drawnCount,
            out int outsideDrawnCount)
        {
            contourPixelCount = 0;
            contourCoveredCount = 0;
            drawnCount = 0;
            outsideDrawnCount = 0;

            int pixelCount = acceptedDrawMask.Length;
            for (int i = 0; i < pixelCount; i++)
            {
                bool drawn = IsDrawnPixel(drawnPixels[i]);
                bool onContour = contourMask[i];
                bool accepted = acceptedDrawMask[i];

                if (onContour)
                {
                    // Coverage tests a disk around the contour pixel, so a stroke slightly off the
                    // line still counts.
                    bool covered = HasDrawnPixelNearby(drawnPixels, i, targetWidth, targetHeight, contourCoverageTolerancePixels);
                    if (covered)
                    {
                        contourCoveredCount++;
                    }
                    contourPixelCount++;
                }

                if (drawn)
                {
                    drawnCount++;

                    if (!accepted)
                    {
                        outsideDrawnCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Stay-inside counts: allowed pixels and drawn ones among them, plus all drawn pixels and
        /// those outside the dilated acceptedDrawMask. A drawn pixel in the tolerance ring is
        /// neither allowed nor outside.
        /// </summary>
        private void EvaluateInsideBoundsStatistics(
            Color32[] drawnPixels,
            out int allowedPixelCount,
            out int insideDrawnCount,
            out int drawnCount,
            out int outsideDrawnCount)
        {
            allowedPixelCount = 0;
            insideDrawnCount = 0;
            drawnCount = 0;
            outsideDrawnCount = 0;

            int pixelCount = acceptedDrawMask.Length;
            for (int i = 0; i < pixelCount; i++)
            {
                bool drawn = IsDrawnPixel(drawnPixels[i]);
                bool allowed = allowedAreaMask[i];
                bool accepted = acceptedDrawMask[i];

                if (allowed)
                {
                    allowedPixelCount++;
                    if (drawn)
                    {
                        insideDrawnCount++;
                    }
                }

                if (drawn)
                {
                    drawnCount++;

                    if (!accepted)
                    {
                        outsideDrawnCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Outline coverage for stay-inside completion, using the same test as
        /// EvaluatePixelStatistics.
        /// </summary>
        private void EvaluateContourCoverageOnly(
            Color32[] drawnPixels,
            out int contourPixelCount,
            out int contourCoveredCount)
        {
            contourPixelCount = 0;
            contourCoveredCount = 0;

            int pixelCount = contourMask.Length;
            for (int i = 0; i < pixelCount; i++)
            {
                if (!contourMask[i])
                {
                    continue;
                }

                contourPixelCount++;
                bool covered = HasDrawnPixelNearby(drawnPixels, i, targetWidth, targetHeight, contourCoverageTolerancePixels);
                if (covered)
                {
                    contourCoveredCount++;
                }
            }
        }

        /// <summary>
        /// Requires both masks and a canvas texture of exactly the target size, because the masks
        /// are indexed in the canvas pixel layout.
        /// </summary>
        private bool CanEvaluate()
        {
            if (drawingCanvas == null || drawingCanvas.DrawingTexture == null)
            {
                return false;
            }

            if (contourMask == null || acceptedDrawMask == null || contourMask.Length == 0 || acceptedDrawMask.Length == 0)
            {
                return false;
            }

            Texture2D drawingTexture = drawingCanvas.DrawingTexture;
            return drawingTexture.width == targetWidth && drawingTexture.height == targetHeight;
        }

        private bool IsDrawnPixel(Color32 pixel)
        {
            if (countAnyAlphaAsDrawn)
            {
                return pixel.a > 0;
            }

            // With alpha ignored, a pure black stroke (0, 0, 0) does not count as drawn.
            return pixel.r > 0 || pixel.g > 0 || pixel.b > 0;
        }

        private bool HasDrawnPixelNearby(
            Color32[] pixels,
            int centerIndex,
            int width,
            int height,
            int radius)
        {
            // Converts the row-major index to coordinates: width 100 and index 250 give x 50, y 2.
            int centerX = centerIndex % width;
            int centerY = centerIndex / width;

            Vector2Int[] offsets = GetCoverageOffsets(radius);
            for (int i = 0; i < offsets.Length; i++)
            {
                int sampleX = centerX + offsets[i].x;
                int sampleY = centerY + offsets[i].y;

                // Offsets past the image edge are skipped rather than wrapped.
                if (sampleX < 0 || sampleY < 0 || sampleX >= width || sampleY >= height)
                {
                    continue;
                }

                int sampleIndex = sampleY * width + sampleX;
                if (IsDrawnPixel(pixels[sampleIndex]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns integer offsets inside a disk of the given radius, cached while the radius stays
        /// the same. Radius 1 yields 5 offsets and radius 2 yields 13.
        /// </summary>
        private Vector2Int[] GetCoverageOffsets(int radius)
        {
            if (radius == cachedCoverageRadius && coverageOffsets != null)
            {
                return coverageOffsets;
            }

            int safeRadius = Mathf.Max(0, radius);
            // Capacity covers the full square; the disk test below drops the corners.
            List<Vector2Int> offsets = new List<Vector2Int>(Mathf.Max(1, ((safeRadius * 2) + 1) * ((safeRadius * 2) + 1)));
            int radiusSquared = safeRadius * safeRadius;
            for (int y = -safeRadius; y <= safeRadius; y++)
            {
                for (int x = -safeRadius; x <= safeRadius; x++)
                {
                    if (((x * x) + (y * y)) > radiusSquared)
                    {
                        continue;
                    }

                    offsets.Add(new Vector2Int(x, y));
                }
            }

            coverageOffsets = offsets.ToArray();
            cachedCoverageRadius = safeRadius;
            return coverageOffsets;
        }

        /// <summary>
        /// Resizes the reference to the canvas, thresholds alpha into a filled mask, derives the
        /// contour and accepted masks for the current mode, and paints the preview. With no canvas
        /// texture, it returns and earlier masks stay in place.
        /// </summary>
        private void BuildTargetFromReference(Texture2D source)
        {
            if (source == null)
            {
                contourMask = null;
                acceptedDrawMask = null;
                allowedAreaMask = null;
                return;
            }

            if (drawingCanvas == null || drawingCanvas.DrawingTexture == null)
            {
                Debug.LogWarning("DrawingAccuracyEvaluator requires UIDrawingCanvas with initialized texture.");
                return;
            }

            Texture2D resizedReference = ResizeToCanvas(source, drawingCanvas.DrawingTexture.width, drawingCanvas.DrawingTexture.height);
            targetWidth = resizedReference.width;
            targetHeight = resizedReference.height;

            Color32[] referencePixels = resizedReference.GetPixels32();
            bool[] filledMask = new bool[referencePixels.Length];

            for (int i = 0; i < referencePixels.Length; i++)
            {
                float alpha = referencePixels[i].a / 255f;
                filledMask[i] = alpha >= alphaThreshold;
            }

            // The contour is every filled pixel that touches an unfilled or off-image neighbour.
            contourMask = BuildContourMask(filledMask, targetWidth, targetHeight);
            allowedAreaMask = filledMask;
            // The accepted mask depends on checkMode at build time, so changing the mode needs a
            // rebuild.
            acceptedDrawMask = checkMode == DrawingCheckMode.StayInsideReference
                ? ExpandMask(allowedAreaMask, targetWidth, targetHeight, insideBoundsTolerancePixels)
                : ExpandMask(contourMask, targetWidth, targetHeight, contourTolerancePixels);

            if (CountMaskPixels(contourMask) == 0 && checkMode == DrawingCheckMode.ContourAccuracy)
            {
                contourMask = filledMask;
                acceptedDrawMask = ExpandMask(contourMask, targetWidth, targetHeight, contourTolerancePixels);
                Debug.LogWarning("Contour mask is empty. Using opaque shape as fallback.");
            }

            // The preview shows the filled area in stay-inside mode and the outline otherwise,
            // optionally thickened.
            bool[] previewMask = checkMode == DrawingCheckMode.StayInsideReference
                ? allowedAreaMask
                : contourMask;

            bool[] previewOutline = previewContourThicknessPixels > 0
                ? ExpandMask(previewMask, targetWidth, targetHeight, previewContourThicknessPixels)
                : previewMask;

            BuildPreviewTexture(previewOutline, targetWidth, targetHeight);
        }

        /// <summary>
        /// Lets the masks be rebuilt from the component's context menu in the Editor.
        /// </summary>
        [ContextMenu("Rebuild Target Mask")]
        public void RebuildTargetMask()
        {
            TryBuildTarget();
        }

        /// <summary>
        /// With no reference, clears all masks so CanEvaluate fails and scoring returns 0.
        /// </summary>
        private void TryBuildTarget()
        {
            if (referencePng == null)
            {
                contourMask = null;
                acceptedDrawMask = null;
                allowedAreaMask = null;
                return;
            }

            BuildTargetFromReference(referencePng);
        }

        /// <summary>
        /// Creates a new texture on each call; masked pixels get contourPreviewColor and the rest
        /// stay transparent. Point filtering keeps mask edges sharp.
        /// </summary>
        private void BuildPreviewTexture(bool[] mask, int width, int height)
        {
            if (referencePreviewImage == null || mask == null)
            {
                return;
            }

            Texture2D preview = new Texture2D(width, height, TextureFormat.RGBA32, false);
            preview.filterMode = FilterMode.Point;
            preview.wrapMode = TextureWrapMode.Clamp;

            Color transparent = Color.clear;
            Color[] pixels = new Color[mask.Length];
            for (int i = 0; i < mask.Length; i++)
            {
                pixels[i] = mask[i]
                    ? contourPreviewColor
                    : transparent;
            }

            preview.SetPixels(pixels);
            preview.Apply(false);

            referencePreviewImage.texture = preview;
        }

        /// <summary>
        /// A filled pixel is contour when any of its 8 neighbours is unfilled or off the image. In
        /// a 3×3 filled block away from the edges, only the centre pixel is not contour.
        /// </summary>
        private static bool[] BuildContourMask(bool[] filledMask, int width, int height)
        {
            bool[] contour = new bool[filledMask.Length];

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int index = y * width + x;
                    if (!filledMask[index])
                    {
                        continue;
                    }

                    bool boundary = false;

                    // The outer loop stops once a boundary is found; the inner break only leaves
                    // the current row.
                    for (int ny = y - 1; ny <= y + 1 && !boundary; ny++)
                    {
                        for (int nx = x - 1; nx <= x + 1; nx++)
                        {
                            if (nx == x && ny == y)
                            {
                                continue;
                            }

                            if (nx < 0 || ny < 0 || nx >= width || ny >= height)
                            {
                                boundary = true;
                                break;
                            }

                            int neighborIndex = ny * width + nx;
                            if (!filledMask[neighborIndex])
                            {
                                boundary = true;
                                break;
                            }
                        }
                    }

                    contour[index] = boundary;
                }
            }

            return contour;
        }

        /// <summary>
        /// Dilates the mask by a disk of the given radius, and a radius of 0 or less returns a
        /// copy. Bounds are clamped per pixel, so nothing wraps to the opposite edge.
        /// </summary>
        private static bool[] ExpandMask(bool[] sourceMask, int width, int height, int radius)
        {
            if (sourceMask == null)
            {
                return null;
            }

            int safeRadius = Mathf.Max(0, radius);
            bool[] result = new bool[sourceMask.Length];
            if (safeRadius == 0)
            {
                for (int i = 0; i < sourceMask.Length; i++)
                {
                    result[i] = sourceMask[i];
                }

                return result;
            }

            int radiusSquared = safeRadius * safeRadius;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int index = y * width + x;
                    if (!sourceMask[index])
                    {
                        continue;
                    }

                    int minX = Mathf.Max(0, x - safeRadius);
                    int maxX = Mathf.Min(width - 1, x + safeRadius);
                    int minY = Mathf.Max(0, y - safeRadius);
                    int maxY = Mathf.Min(height - 1, y + safeRadius);

                    for (int sampleY = minY; sampleY <= maxY; sampleY++)
                    {
                        int deltaY = sampleY - y;
                        for (int sampleX = minX; sampleX <= maxX; sampleX++)
                        {
                            int deltaX = sampleX - x;
                            if (((deltaX * deltaX) + (deltaY * deltaY)) > radiusSquared)
                            {
                                continue;
                            }

                            int sampleIndex = sampleY * width + sampleX;
                            result[sampleIndex] = true;
                        }
                    }
                }
            }

            return result;
        }

        private static int CountMaskPixels(bool[] mask)
        {
            if (mask == null)
            {
                return 0;
            }

            int count = 0;
            for (int i = 0; i < mask.Length; i++)
            {
                if (mask[i])
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Scales the source to the target size by blitting into a temporary render texture and
        /// reading it back. It restores the previously active render texture and releases the
        /// temporary one.
        /// </summary>
        private static Texture2D ResizeToCanvas(Texture2D source, int targetW, int targetH)
        {
            RenderTexture rt = RenderTexture.GetTemporary(targetW, targetH, 0, RenderTextureFormat.ARGB32);
            Graphics.Blit(source, rt);

            RenderTexture previous = RenderTexture.active;
            RenderTexture.active = rt;

            Texture2D output = new Texture2D(targetW, targetH, TextureFormat.RGBA32, false);
            output.filterMode = source != null ? source.filterMode : FilterMode.Bilinear;
            output.wrapMode = TextureWrapMode.Clamp;
            // ReadPixels copies from the active render texture, which is why rt is made active
            // just before.
            output.ReadPixels(new Rect(0, 0, targetW, targetH), 0, 0);
            output.Apply(false);

            RenderTexture.active = previous;
            RenderTexture.ReleaseTemporary(rt);

            return output;
        }
    }
}
