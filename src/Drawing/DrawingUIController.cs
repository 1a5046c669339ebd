/*
 * Shows the evaluator's latest scores as text, shows the finish button once the drawing is
 * completed, and offers UI-event handlers for evaluating, clearing, finishing and choosing brush
 * colours. Update refreshes the display on an unscaled-time interval, and each handler refreshes
 * it at once after acting. A passed finish check calls GameConroller to end drawing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Drawing
{
    /// <summary>
    /// Reads only the evaluator's public state; all scoring happens in DrawingAccuracyEvaluator.
    /// </summary>
    public class DrawingUIController : MonoBehaviour
    {
        [Header("Dependencies")]
        [SerializeField] private UIDrawingCanvas drawingCanvas;
        [SerializeField] private DrawingAccuracyEvaluator accuracyEvaluator;

        [Header("Text Output")]
        [SerializeField] private TMP_Text accuracyText;
        [SerializeField] private Text legacyAccuracyText;
        /// <summary>
        /// Labels are shown as written, followed by percentages with one decimal place.
        /// </summary>
        [SerializeField] private string prefix = "Точность: ";
        [SerializeField] private string completionPrefix = "Завершённость: ";
        [SerializeField] private string completedLabel = "Статус: завершено";
        [SerializeField] private string inProgressLabel = "Статус: в процессе";
        [SerializeField] private string stayInsideModeText = "Режим: не выходи за границы контура";
        [SerializeField] private string noDataText = "Точность: --\nЗавершённость: --\nСтатус: --";

        [Header("Finish UI")]
        [SerializeField] private GameObject finishButtonRoot;

        [Header("Update")]
        [SerializeField] private bool updateContinuously = true;
        /// <summary>
        /// Seconds of unscaled time between display refreshes, at least 0.01.
        /// </summary>
        [SerializeField, Min(0.01f)] private float updateInterval = 0.2f;

        /// <summary>
        /// Starts at 0, so the first Update refreshes immediately.
        /// </summary>
        private float nextUiUpdateTime;

        private void Start()
        {
            RefreshUiState();
        }

        private void Update()
        {
            if (!updateContinuously)
            {
                return;
            }

            if (Time.unscaledTime >= nextUiUpdateTime)
            {
                RefreshUiState();
                nextUiUpdateTime = Time.unscaledTime + updateInterval;
            }
        }

        public void EvaluateAndRefresh()
        {
            if (accuracyEvaluator != null)
            {
                accuracyEvaluator.EvaluateNow();
            }

            RefreshUiState();
        }

        /// <summary>
        /// Clears before evaluating, so the scores describe the empty canvas rather than the
        /// previous drawing.
        /// </summary>
        public void ClearAndRefresh()
        {
            if (drawingCanvas != null)
            {
                drawingCanvas.ClearDrawing();
            }

            if (accuracyEvaluator != null)
            {
                accuracyEvaluator.EvaluateNow();
            }

            RefreshUiState();
        }

        public void OnFinishButtonPressed()
        {
            if (accuracyEvaluator == null)
            {
                return;
            }

            // The evaluator may roll back the stage on failure; only a pass ends drawing.
            bool passed = accuracyEvaluator.ValidateFinishAndHandleRollback();
            if (passed)
            {
                GameConroller.Instance.EndDrawing();
            }

            RefreshUiState();
        }


        public void SetBrushColor(Color newColor)
        {
            if (drawingCanvas == null)
            {
                return;
            }

            drawingCanvas.BrushColor = newColor;
        }

        public void SetBrushColorFromImage(Image colorSourceImage)
        {
            if (colorSourceImage == null)
            {
                return;
            }

            SetBrushColor(colorSourceImage.color);
        }

        public void SetBrushColorFromGraphic(Graphic sourceGraphic)
        {
            if (sourceGraphic == null)
            {
                return;
            }

            SetBrushColor(sourceGraphic.color);
        }

        private void RefreshUiState()
        {
            UpdateAccuracyText();
            UpdateFinishButtonVisibility();
        }

        private void UpdateAccuracyText()
        {
            if (accuracyEvaluator == null)
            {
                WriteText(noDataText);
                return;
            }

            // Stay-inside mode shows only the mode text and hides the numbers.
            if (accuracyEvaluator.IsStayInsideMode)
            {
                WriteText(stayInsideModeText);
                return;
            }

            // Clamped so the display stays within 0–100%; a completion of 0.575 shows as 57.5.
            float clampedAccuracy = Mathf.Clamp01(accuracyEvaluator.LastAccuracy);
            float clampedCompletion = Mathf.Clamp01(accuracyEvaluator.LastCompletion);
            string percentText = (clampedAccuracy * 100f).ToString("F1");
            string completionText = (clampedCompletion * 100f).ToString("F1");
            string statusText = accuracyEvaluator.IsCompleted ? completedLabel : inProgressLabel;

            WriteText($"{prefix}{percentText}%\n{completionPrefix}{completionText}%\n{statusText}");
        }

        private void UpdateFinishButtonVisibility()
        {
            if (finishButtonRoot == null)
            {
                return;
            }

            bool canShowFinishButton = accuracyEvaluator != null && accuracyEvaluator.IsCompleted;

            // SetActive is called only when visibility actually changes.
            if (finishButtonRoot.activeSelf != canShowFinishButton)
            {
                finishButtonRoot.SetActive(canShowFinishButton);
            }
        }

        /// <summary>
        /// Writes to both text components when both are assigned.
        /// </summary>
        private void WriteText(string value)
        {
            if (accuracyText != null)
            {
                accuracyText.text = value;
            }

            if (legacyAccuracyText != null)
            {
                legacyAccuracyText.text = value;
            }
        }
    }
}
