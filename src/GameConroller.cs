/*
 * Holds the game's single progression state: the current stage, a set of flags, and booleans for
 * each open overlay, which together decide whether world interaction and the guide are allowed.
 * Each minigame Start/End pair swaps its canvas with the main room and toggles the interaction
 * lock. Completion callbacks set a flag and pass the next stage to AdvanceWithOptionalDialogue,
 * which either sets the stage at once or stores it until CloseDialogue runs. A pending End stage
 * is routed through the credits before it is applied. A failure opens the screamer, waits, resets
 * that stage's minigame progress, then either reloads the scene or restores play in place. Awake
 * publishes the static Instance and hides the UI before Start applies the configured start stage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameConroller : MonoBehaviour
{
    /// <summary>
    /// Dialogue played at stage transitions. A null scenario makes the matching transition apply
    /// its next stage immediately, without any dialogue.
    /// </summary>
    [SerializeField] private Scenario introGuideClosedScenario;
    [SerializeField] private Scenario drawingCompletedScenario;
    [SerializeField] private Scenario windowCleanedScenario;
    [SerializeField] private Scenario windowCoveredScenario;
    [SerializeField] private Scenario candlesLitScenario;
    [SerializeField] private Scenario soupCookedScenario;
    [SerializeField] private Scenario demonNameFoundScenario;
    [SerializeField] private Scenario midnightReachedScenario;

    [Header("Scene Roots")]
    [SerializeField] private GameObject mainRoom;
    [SerializeField] private GameObject drawingCanvas;
    [SerializeField] private GameObject windowCleaningCanvas;
    [SerializeField] private GameObject candlesCanvas;
    [SerializeField] private GameObject fridgeCanvas;
    [SerializeField] private GameObject booksCanvas;
    [SerializeField] private GameObject clockCanvas;

    [Header("Credits")]
    [SerializeField] private GameObject creditsCanvas;

    [Tooltip("Если выключено — показывается только канвас (статичный текст). Включи, когда настроишь CreditsRollingController.")]
    [SerializeField] private bool useScrollingCredits;
    [SerializeField] private CreditsRollingController creditsRolling;

    [Tooltip("Для статичных титров: автозакрытие и переход в End. 0 = только кнопка или вызов OnCreditsFinished() из UI.")]
    [SerializeField, Min(0f)] private float autoCloseStaticCreditsAfterSeconds;
    [SerializeField] private GameObject dialogueCanvas;
    [SerializeField] private GameObject screamerCanvas;

    [Header("Guide")]
    [SerializeField] private GameObject guide;
    [SerializeField] private Guide guideScript;

    [Header("Legacy Scene Objects")]
    [SerializeField] private GameObject completedDrawing;

    [Header("Known Minigames")]
    [SerializeField] private Drawing.UIDrawingCanvas pentagramDrawingCanvas;
    [SerializeField] private Drawing.DrawingAccuracyEvaluator pentagramAccuracyEvaluator;
    [SerializeField] private WindowCleaningMinigame windowCleaningMinigame;
    [SerializeField] private CandlesMinigameController candlesMinigameController;
    [SerializeField] private FridgeIngredientsMinigameController fridgeIngredientsMinigameController;
    [SerializeField] private ClockMinigameController clockMinigameController;
    [Header("Soup Stage")]
    [SerializeField] private GameObject[] soupIngredientWorldObjects;

    [Header("Dialogue")]
    [SerializeField] private FramesController framesController;

    [Header("Flow")]
    [SerializeField] private GameStage startStage = GameStage.IntroGuide;
    [SerializeField] private GameStage stageAfterIntroGuideDialogue = GameStage.DrawPentagram;
    /// <summary>
    /// EndDrawing uses this value unless it is None, in which case it falls back to
    /// stageAfterDrawingComplete. For example, None here with CleanWindow below gives CleanWindow.
    /// </summary>
    [SerializeField] private GameStage stageAfterDrawingDialogue = GameStage.AnswerMagicBall;
    [SerializeField] private GameStage stageAfterDrawingComplete = GameStage.AnswerMagicBall;
    [SerializeField] private bool autoOpenGuideOnStart = true;
    /// <summary>
    /// These values pass through AdvanceWithOptionalDialogue, so a None value leaves the current
    /// stage unchanged after the matching event.
    /// </summary>
    [SerializeField] private GameStage stageAfterWindowCleanedDialogue = GameStage.FindCurtains;
    [SerializeField] private GameStage stageAfterWindowCoveredDialogue = GameStage.LightCandles;
    [SerializeField] private GameStage stageAfterCandlesDialogue = GameStage.FindSoupIngredients;
    [SerializeField] private GameStage stageAfterSoupDialogue = GameStage.FindDemonName;
    [SerializeField] private GameStage stageAfterDemonNameDialogue = GameStage.SetClockToMidnight;
    /// <summary>
    /// End is sent to the credits only when a midnight scenario is shown and a credits canvas
    /// exists. Without a scenario, End is set directly.
    /// </summary>
    [SerializeField] private GameStage stageAfterMidnightDialogue = GameStage.End;

    [Header("Failure Handling")]
    [SerializeField, Min(0f)] private float screamerDuration = 3f;
    /// <summary>
    /// When true, a failure reloads the active scene. When false, the screamer closes and play
    /// resumes in the same scene state.
    /// </summary>
    [SerializeField] private bool restartSceneOnFailure = true;
    /// <summary>
    /// Extra per-stage reset targets. Only components implementing IMinigameResettable are reset;
    /// other entries are skipped without a message.
    /// </summary>
    [SerializeField] private StageResetConfig[] stageResetConfigs;

    [Header("Runtime Debug")]
    [SerializeField] private GameStage currentStage = GameStage.None;
    /// <summary>
    /// Set by SetMainRoom(false), by window cleaning inside the room and by minigame resume. It
    /// blocks CanInteract but not CanOpenGuide.
    /// </summary>
    [SerializeField] private bool worldInteractionLock;
    [SerializeField] private bool isDialogueOpen;
    [SerializeField] private bool isMinigameOpen;
    [SerializeField] private bool isGuideOpen;
    [SerializeField] private bool isBookOpen;
    [SerializeField] private bool isScreamerOpen;
    [SerializeField] private bool isCreditsOpen;
    /// <summary>
    /// SetFlag keeps this list free of duplicates and never stores None.
    /// </summary>
    [SerializeField] private List<GameFlag> activeFlags = new();
    /// <summary>
    /// None means closing the dialogue changes nothing. CloseDialogue reads the value and clears
    /// it.
    /// </summary>
    private GameStage pendingStageAfterDialogue;
    /// <summary>
    /// Set only when the pending dialogue stage is End and a credits canvas exists.
    /// OnCreditsFinished applies it.
    /// </summary>
    private GameStage pendingStageAfterCredits;
    /// <summary>
    /// Kept so StartCredits and OnCreditsFinished can cancel a pending auto-close. It is cleared
    /// once the timer fires.
    /// </summary>
    private Coroutine staticCreditsCloseCoroutine;

    /// <summary>
    /// Assigned in every Awake, so if several controllers exist, the one that woke last is the one
    /// other scripts reach.
    /// </summary>
    public static GameConroller Instance { get; private set; }

    public bool CanInteract
    {
        get
        {
            // Interaction is allowed only when the lock is off and no dialogue, minigame, guide,
            // book, screamer or credits overlay is open.
            return !worldInteractionLock
                   && !isDialogueOpen
                   && !isMinigameOpen
                   && !isGuideOpen
                   && !isBookOpen
                   && !isScreamerOpen
                   && !isCreditsOpen;
        }
    }

    /// <summary>
    /// Unlike CanInteract, this ignores worldInteractionLock and isGuideOpen.
    /// </summary>
    public bool CanOpenGuide => !isDialogueOpen && !isMinigameOpen && !isBookOpen && !isScreamerOpen && !isCreditsOpen;
    public bool DrawingIsComplited => HasFlag(GameFlag.PentagramCompleted);
    public GameStage CurrentStage => currentStage;
    /// <summary>
    /// Remembered by OpenBookCanvas so that CloseBookCanvas closes the same controller it opened.
    /// </summary>
    private BooksCanvasController activeBooksCanvasController;

    /// <summary>
    /// Pairs a stage with the components that ResetMinigameProgressForStage may reset when that
    /// stage fails.
    /// </summary>
    [System.Serializable]
    private class StageResetConfig
    {
        public GameStage stage;
        public MonoBehaviour[] resetTargets;
    }

    private void Awake()
    {
        Instance = this;
        // Runs before any Start, so every overlay canvas begins hidden and the guide object begins
        // active, however the scene was saved.
        ApplyImmediateUiState();
    }

    private void Start()
    {
        SetStage(startStage);
        // The guide is auto-opened only at IntroGuide and only if it is not already open, so Click
        // is not sent to an open guide.
        if (autoOpenGuideOnStart && guideScript != null && currentStage == GameStage.IntroGuide && !guideScript.IsOpen)
        {
            guideScript.Click();
        }
    }

    public void OpenScreamer()
    {
        // Blocks a second restart coroutine while one is already waiting.
        if (isScreamerOpen) return;
        isScreamerOpen = true;

        if (screamerCanvas != null)
        {
            screamerCanvas.SetActive(true);
        }

        StartCoroutine(RestartGameCoroutine());
    }

    public void CloseScreamer()
    {
        isScreamerOpen = false;
        if (screamerCanvas != null)
        {
            screamerCanvas.SetActive(false);
        }
    }

    private IEnumerator RestartGameCoroutine()
    {
        // The reset below targets whatever stage is current when the wait ends.
        yield return new WaitForSeconds(screamerDuration);
        ResetMinigameProgressForStage(currentStage);
        if (restartSceneOnFailure)
        {
            // Reloading by build index rebuilds the scene from scratch. The yield break skips the
            // in-place restore that would otherwise run in the same frame.
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
            yield break;
        }

        // In-place path: hide the screamer, re-apply the stage and restart the candles or clock
        // controller if its canvas is still showing.
        CloseScreamer();
        SetStage(currentStage);
        ResumeMinigameForCurrentStageIfNeeded();
    }

    public void StartDrawing()
    {
        // Clears the canvas and evaluator before showing them, so every attempt starts blank.
        ResetDrawingMinigameState();
        isMinigameOpen = true;
        SetMainRoom(false);
        if (drawingCanvas != null)
        {
            drawingCanvas.SetActive(true);
        }
    }

    /// <summary>
    /// Runs with no stage check, so finishing the drawing always sets the flag and advances.
    /// </summary>
    public void EndDrawing()
    {
        isMinigameOpen = false;
        SetMainRoom(true);
        if (drawingCanvas != null)
        {
            drawingCanvas.SetActive(false);
        }
        SetFlag(GameFlag.PentagramCompleted, true);
        if (completedDrawing != null)
        {
            completedDrawing.SetActive(true);
        }

        GameStage nextStage = stageAfterDrawingDialogue != GameStage.None
            ? stageAfterDrawingDialogue
            : stageAfterDrawingComplete;
        AdvanceWithOptionalDialogue(drawingCompletedScenario, nextStage);
    }

    public void StartWindowCleaning()
    {
        ResetWindowCleaningMinigameState();
        isMinigameOpen = true;
        // If the canvas sits under mainRoom, hiding the room would hide the canvas too, so only
        // interaction is locked. Otherwise the room is hidden.
        if (mainRoom != null && windowCleaningCanvas != null && windowCleaningCanvas.transform.IsChildOf(mainRoom.transform))
        {
            worldInteractionLock = true;
        }
        else
        {
            SetMainRoom(false);
        }

        if (windowCleaningCanvas != null)
        {
            windowCleaningCanvas.SetActive(true);
        }
    }

    public void EndWindowCleaning()
    {
        isMinigameOpen = false;
        // Mirrors the parent check in StartWindowCleaning, so the room state is restored the same
        // way it was changed.
        if (mainRoom != null && windowCleaningCanvas != null && windowCleaningCanvas.transform.IsChildOf(mainRoom.transform))
        {
            worldInteractionLock = false;
        }
        else
        {
            SetMainRoom(true);
        }

        if (windowCleaningCanvas != null)
        {
            windowCleaningCanvas.SetActive(false);
        }
        SetFlag(GameFlag.WindowCleaned, true);

        // The Include option also searches inactive objects. Only the first match found is
        // notified.
        WindowCleaningInteraction windowCleaningInteraction =
            FindFirstObjectByType<WindowCleaningInteraction>(FindObjectsInactive.Include);
        if (windowCleaningInteraction != null)
        {
            windowCleaningInteraction.ApplyDisableAfterSuccessfulUse();
        }

        // Advances only during CleanWindow. A later cleaning sets the flag without moving the
        // stage.
        if (currentStage == GameStage.CleanWindow)
        {
            AdvanceWithOptionalDialogue(windowCleanedScenario, stageAfterWindowCleanedDialogue);
        }
    }

    /// <summary>
    /// Candles progress is reset only by ResetMinigameProgressForStage after a failure, not when
    /// the minigame starts.
    /// </summary>
    public void StartCandlesMinigame()
    {
        isMinigameOpen = true;
        SetMainRoom(false);
        if (candlesCanvas != null)
        {
            candlesCanvas.SetActive(true);
        }

        if (candlesMinigameController != null)
        {
            candlesMinigameController.StartMinigame();
        }
    }

    public void EndCandlesMinigame()
    {
        isMinigameOpen = false;
        SetMainRoom(true);
        if (candlesCanvas != null)
        {
            candlesCanvas.SetActive(false);
        }

        if (candlesMinigameController != null)
        {
            candlesMinigameController.StopMinigame();
        }
    }

    public void StartFridgeMinigame()
    {
        isMinigameOpen = true;
        SetMainRoom(false);

        if (fridgeCanvas != null)
        {
            fridgeCanvas.SetActive(true);
        }

        if (fridgeIngredientsMinigameController != null)
        {
            fridgeIngredientsMinigameController.StartMinigame();
        }
    }

    public void EndFridgeMinigame()
    {
        isMinigameOpen = false;
        SetMainRoom(true);

        if (fridgeCanvas != null)
        {
            fridgeCanvas.SetActive(false);
        }

        if (fridgeIngredientsMinigameController != null)
        {
            fridgeIngredientsMinigameController.StopMinigame();
        }
    }

    public void StartClockMinigame()
    {
        isMinigameOpen = true;
        SetMainRoom(false);

        if (clockCanvas != null)
        {
            clockCanvas.SetActive(true);
        }

        if (clockMinigameController != null)
        {
            clockMinigameController.StartMinigame();
        }
    }

    public void EndClockMinigame()
    {
        isMinigameOpen = false;
        SetMainRoom(true);

        if (clockCanvas != null)
        {
            clockCanvas.SetActive(false);
        }

        if (clockMinigameController != null)
        {
            clockMinigameController.StopMinigame();
        }
    }

    public void OpenBookCanvas(BooksCanvasController booksController, int bookIndex, string bookId)
    {
        if (booksController == null)
        {
            return;
        }

        isBookOpen = true;
        activeBooksCanvasController = booksController;
        if (booksCanvas != null)
        {
            booksCanvas.SetActive(true);
        }

        // A whitespace-only id such as "  " counts as blank, so the index is used instead.
        if (!string.IsNullOrWhiteSpace(bookId))
        {
            booksController.OpenBookById(bookId);
        }
        else
        {
            booksController.OpenBookByIndex(bookIndex);
        }

    }

    public void CloseBookCanvas()
    {
        // Works with no book open: the null check skips CloseBookSilently, and only the flag and
        // canvas are reset.
        isBookOpen = false;
        if (activeBooksCanvasController != null)
        {
            activeBooksCanvasController.CloseBookSilently();
        }
        activeBooksCanvasController = null;

        if (booksCanvas != null)
        {
            booksCanvas.SetActive(false);
        }
    }

    private void SetMainRoom(bool isActive)
    {
        // The lock is always set to the inverse of isActive, even when mainRoom is null.
        worldInteractionLock = !isActive;
        if (mainRoom != null)
        {
            mainRoom.SetActive(isActive);
        }
    }

    public void OpenGuide()
    {
        // Only records that the guide is open. It returns with no change while CanOpenGuide is
        // false.
        if (!CanOpenGuide)
        {
            return;
        }

        isGuideOpen = true;
    }

    public void CloseGuide()
    {
        isGuideOpen = false;
        // The GuideWasClosed flag makes the intro transition run only on the first close. Later
        // closes just clear isGuideOpen.
        if (!HasFlag(GameFlag.GuideWasClosed))
        {
            SetFlag(GameFlag.GuideWasClosed, true);
            if (currentStage == GameStage.IntroGuide)
            {
                if (introGuideClosedScenario != null)
                {
                    SetStageAfterDialogueClose(stageAfterIntroGuideDialogue);
                    OpenDialogue(introGuideClosedScenario);
                }
                else
                {
                    // With no intro scenario the stage is set directly, even when
                    // stageAfterIntroGuideDialogue is None.
                    SetStage(stageAfterIntroGuideDialogue);
                }
            }
        }
    }

    public void OpenDialogue(Scenario scenario)
    {
        // Every early exit goes through CloseDialogue, which still applies any pending stage, so a
        // missing or empty scenario does not stall progression.
        if (scenario == null || framesController == null || dialogueCanvas == null)
        {
            CloseDialogue();
            return;
        }

        if (scenario.Frames == null || scenario.Frames.Count == 0)
        {
            Debug.LogWarning("GameConroller: scenario '" + scenario.name + "' has no frames. Dialogue skipped.", this);
            CloseDialogue();
            return;
        }

        isDialogueOpen = true;
        dialogueCanvas.SetActive(true);
        framesController.SetScenario(scenario);
    }

    public void CloseDialogue()
    {
        isDialogueOpen = false;
        if (dialogueCanvas != null)
        {
            dialogueCanvas.SetActive(false);
        }

        // The pending value is copied and cleared before it is used, so it is applied at most
        // once.
        if (pendingStageAfterDialogue != GameStage.None)
        {
            GameStage pending = pendingStageAfterDialogue;
            pendingStageAfterDialogue = GameStage.None;
            // Example: midnight dialogue closes with End pending and a credits canvas present. The
            // credits open, and the stage becomes End only when OnCreditsFinished runs.
            if (pending == GameStage.End && creditsCanvas != null)
            {
                pendingStageAfterCredits = pending;
                StartCredits();
                return;
            }

            SetStage(pending);
        }
    }

    /// <summary>
    /// Called only after CloseDialogue has checked creditsCanvas for null. It stops any earlier
    /// auto-close timer so that timer can't close these credits.
    /// </summary>
    private void StartCredits()
    {
        if (staticCreditsCloseCoroutine != null)
        {
            StopCoroutine(staticCreditsCloseCoroutine);
            staticCreditsCloseCoroutine = null;
        }

        if (framesController != null)
        {
            framesController.StopBackgroundMusic();
        }

        isCreditsOpen = true;
        creditsCanvas.SetActive(true);

        if (useScrollingCredits && creditsRolling != null)
        {
            // The scrolling controller receives OnCreditsFinished as its completion callback, and
            // the static-timer path is skipped.
            creditsRolling.Play(OnCreditsFinished);
            return;
        }
        else if (useScrollingCredits && creditsRolling == null)
        {
            Debug.LogWarning(
                "GameConroller: useScrollingCredits включён, но Credits Rolling не назначен — показываются статичные титры.",
                this);
        }

        // With 0 seconds the credits stay open until something calls OnCreditsFinished.
        if (autoCloseStaticCreditsAfterSeconds > 0f)
        {
            staticCreditsCloseCoroutine = StartCoroutine(StaticCreditsAutoCloseCoroutine());
        }
    }

    private IEnumerator StaticCreditsAutoCloseCoroutine()
    {
        yield return new WaitForSecondsRealtime(autoCloseStaticCreditsAfterSeconds);
        // Cleared before the call, so OnCreditsFinished does not stop the coroutine that is
        // running it.
        staticCreditsCloseCoroutine = null;
        OnCreditsFinished();
    }

    /// <summary>
    /// Вызвать из анимации ролла (обязательно) и из кнопки «Закончить», если титры не прокручиваются за один раз.
    /// </summary>
    public void OnCreditsFinished()
    {
        // Makes any call after the first a no-op, whether it comes from the roll, the timer or a
        // button.
        if (!isCreditsOpen) return;

        if (staticCreditsCloseCoroutine != null)
        {
            StopCoroutine(staticCreditsCloseCoroutine);
            staticCreditsCloseCoroutine = null;
        }

        isCreditsOpen = false;
        if (creditsCanvas != null)
        {
            creditsCanvas.SetActive(false);
        }

        GameStage stage = pendingStageAfterCredits;
        pendingStageAfterCredits = GameStage.None;
        if (stage != GameStage.None)
        {
            SetStage(stage);
        }
    }

    public void AddTapestry()
    {
        SetFlag(GameFlag.TapestryTaken, true);
    }

    public void AddCurtains()
    {
        SetFlag(GameFlag.CurtainsTaken, true);
        // Taking the curtains outside FindCurtains only records the flag.
        if (currentStage == GameStage.FindCurtains)
        {
            SetStage(GameStage.CoverWindow);
        }
    }

    public void CoverWindowWithCurtains()
    {
        SetFlag(GameFlag.WindowCovered, true);
        // Covering outside CoverWindow sets the flag but starts no dialogue and changes no stage.
        if (currentStage == GameStage.CoverWindow)
        {
            AdvanceWithOptionalDialogue(windowCoveredScenario, stageAfterWindowCoveredDialogue);
        }
    }

    public void OnCandlesLit()
    {
        // The minigame is closed first, so the following dialogue opens over the restored main
        // room.
        EndCandlesMinigame();
        SetFlag(GameFlag.CandlesLit, true);
        AdvanceWithOptionalDialogue(candlesLitScenario, stageAfterCandlesDialogue);
    }

    public void OnSoupCooked()
    {
        SetFlag(GameFlag.SoupCooked, true);
        AdvanceWithOptionalDialogue(soupCookedScenario, stageAfterSoupDialogue);
    }

    public void OnFridgeIngredientsCollected()
    {
        // Hides the fridge UI, then shows the ingredient objects in the room so they can be thrown
        // into the pot.
        EndFridgeMinigame();
        SetFlag(GameFlag.SoupIngredientsFound, true);
        SetSoupIngredientsWorldActive(true);

        // Only this stage advances; collecting at any other time leaves the stage as it is.
        if (currentStage == GameStage.FindSoupIngredients)
        {
            SetStage(GameStage.ThrowIngredientsIntoPot);
        }
    }

    public void OnDemonNameFound()
    {
        SetFlag(GameFlag.DemonNameFound, true);
        AdvanceWithOptionalDialogue(demonNameFoundScenario, stageAfterDemonNameDialogue);
    }

    public void OnMidnightReached()
    {
        EndClockMinigame();
        SetFlag(GameFlag.MidnightReached, true);
        AdvanceWithOptionalDialogue(midnightReachedScenario, stageAfterMidnightDialogue);
    }

    public void FailCurrentStage()
    {
        if (isScreamerOpen)
        {
            return;
        }

        OpenScreamer();
    }

    public void SetStage(GameStage newStage)
    {
        // Plain assignment with no checks or side effects. Pending and credits handling live in
        // the callers.
        currentStage = newStage;
    }

    public void SetStageAfterDialogueClose(GameStage newStage)
    {
        pendingStageAfterDialogue = newStage;
    }

    private void AdvanceWithOptionalDialogue(Scenario scenario, GameStage nextStage)
    {
        // With a scenario, the stage waits for the dialogue to close. Because OpenDialogue falls
        // back to CloseDialogue, a scenario with no frames still applies it.
        if (scenario != null)
        {
            if (nextStage != GameStage.None)
            {
                SetStageAfterDialogueClose(nextStage);
            }

            OpenDialogue(scenario);
            return;
        }

        // Without a scenario the stage changes at once, unless nextStage is None.
        if (nextStage != GameStage.None)
        {
            SetStage(nextStage);
        }
    }

    public bool IsAnyStageAllowed(GameStage[] allowedStages)
    {
        // A null or empty list means the interaction is allowed in every stage.
        if (allowedStages == null || allowedStages.Length == 0)
        {
            return true;
        }

        // Example: a list of CleanWindow and FindCurtains with FindCurtains current returns true
        // at the second element.
        for (int i = 0; i < allowedStages.Length; i++)
        {
            if (allowedStages[i] == currentStage)
            {
                return true;
            }
        }

        return false;
    }

    public bool HasFlag(GameFlag flag)
    {
        // None counts as always held, so a None entry in a requirement list never blocks.
        if (flag == GameFlag.None)
        {
            return true;
        }

        return activeFlags.Contains(flag);
    }

    public bool HasAllFlags(GameFlag[] requiredFlags)
    {
        // A null or empty requirement list is always satisfied.
        if (requiredFlags == null || requiredFlags.Length == 0)
        {
            return true;
        }

        for (int i = 0; i < requiredFlags.Length; i++)
        {
            if (!HasFlag(requiredFlags[i]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// None is ignored. Enabling a flag that is already held keeps a single entry, and disabling a
    /// flag that is absent changes nothing.
    /// </summary>
    public void SetFlag(GameFlag flag, bool enabled)
    {
        if (flag == GameFlag.None)
        {
            return;
        }

        if (enabled)
        {
            if (!activeFlags.Contains(flag))
            {
                activeFlags.Add(flag);
            }
            return;
        }

        activeFlags.Remove(flag);
    }

    public bool CanUseWorldInteraction(Object requester)
    {
        return CanInteract;
    }

    /// <summary>
    /// Runs the built-in reset for the failed stage, then every matching config entry, and warns
    /// when nothing was reset. Example: LightCandles with the candles controller assigned and no
    /// configs resets silently, while FindCurtains with no configs logs a warning.
    /// </summary>
    private void ResetMinigameProgressForStage(GameStage stage)
    {
        bool resetApplied = false;

        if (stage == GameStage.DrawPentagram)
        {
            // The or-assignment keeps resetApplied true once any reset has succeeded.
            resetApplied |= ResetDrawingMinigameState();
        }

        if (stage == GameStage.CleanWindow)
        {
            resetApplied |= ResetWindowCleaningMinigameState();
        }

        if (stage == GameStage.LightCandles)
        {
            resetApplied |= ResetCandlesMinigameState();
        }

        if (stage == GameStage.SetClockToMidnight)
        {
            resetApplied |= ResetClockMinigameState();
        }

        if (stageResetConfigs == null || stageResetConfigs.Length == 0)
        {
            if (!resetApplied)
            {
                Debug.LogWarning($"No reset targets configured for stage {stage}.", this);
            }
            return;
        }

        for (int configIndex = 0; configIndex < stageResetConfigs.Length; configIndex++)
        {
            StageResetConfig config = stageResetConfigs[configIndex];
            // Entries for other stages, null entries and entries with no targets are skipped.
            // Several entries may match the same stage.
            if (config == null || config.stage != stage || config.resetTargets == null)
            {
                continue;
            }

            for (int targetIndex = 0; targetIndex < config.resetTargets.Length; targetIndex++)
            {
                // This pattern skips both null slots and components that don't implement
                // IMinigameResettable.
                if (config.resetTargets[targetIndex] is not IMinigameResettable resettable)
                {
                    continue;
                }

                resettable.ResetMinigameState();
                resetApplied = true;
            }
        }

        if (!resetApplied)
        {
            Debug.LogWarning($"Stage {stage} failed, but no minigame resettable targets were applied.", this);
        }
    }

    /// <summary>
    /// Returns true if at least one of the two drawing components was assigned and reset.
    /// </summary>
    private bool ResetDrawingMinigameState()
    {
        bool appliedReset = false;

        if (pentagramDrawingCanvas != null)
        {
            pentagramDrawingCanvas.ResetMinigameState();
            appliedReset = true;
        }

        if (pentagramAccuracyEvaluator != null)
        {
            pentagramAccuracyEvaluator.ResetMinigameState();
            appliedReset = true;
        }

        return appliedReset;
    }

    /// <summary>
    /// Returns false when the minigame is not assigned, which lets the caller decide whether to
    /// warn.
    /// </summary>
    private bool ResetWindowCleaningMinigameState()
    {
        if (windowCleaningMinigame == null)
        {
            return false;
        }

        windowCleaningMinigame.ResetMinigameState();
        return true;
    }

    private bool ResetCandlesMinigameState()
    {
        if (candlesMinigameController == null)
        {
            return false;
        }

        candlesMinigameController.ResetMinigameState();
        return true;
    }

    private bool ResetClockMinigameState()
    {
        if (clockMinigameController == null)
        {
            return false;
        }

        clockMinigameController.ResetMinigameState();
        return true;
    }

    private void SetSoupIngredientsWorldActive(bool isActive)
    {
        if (soupIngredientWorldObjects == null)
        {
            return;
        }

        // Null slots in the array are skipped.
        for (int i = 0; i < soupIngredientWorldObjects.Length; i++)
        {
            if (soupIngredientWorldObjects[i] != null)
            {
                soupIngredientWorldObjects[i].SetActive(isActive);
            }
        }
    }

    private void EndOpenMinigameIfAny()
    {
        if (!isMinigameOpen)
        {
            return;
        }

        if (drawingCanvas != null && drawingCanvas.activeSelf)
        {
            drawingCanvas.SetActive(false);
        }

        if (windowCleaningCanvas != null && windowCleaningCanvas.activeSelf)
        {
            windowCleaningCanvas.SetActive(false);
        }

        if (candlesCanvas != null && candlesCanvas.activeSelf)
        {
            candlesCanvas.SetActive(false);
        }

        if (clockCanvas != null && clockCanvas.activeSelf)
        {
            clockCanvas.SetActive(false);
        }

        if (candlesMinigameController != null)
        {
            candlesMinigameController.StopMinigame();
        }

        isMinigameOpen = false;
        SetMainRoom(true);
    }

    /// <summary>
    /// After an in-place restart, a candles or clock canvas that is still showing gets its
    /// minigame-open state and lock reasserted, and its controller is restarted.
    /// </summary>
    private void ResumeMinigameForCurrentStageIfNeeded()
    {
        if (currentStage == GameStage.LightCandles
            && candlesCanvas != null
            && candlesCanvas.activeSelf
            && candlesMinigameController != null)
        {
            isMinigameOpen = true;
            worldInteractionLock = true;
            candlesMinigameController.StartMinigame();
        }

        if (currentStage == GameStage.SetClockToMidnight
            && clockCanvas != null
            && clockCanvas.activeSelf
            && clockMinigameController != null)
        {
            isMinigameOpen = true;
            worldInteractionLock = true;
            clockMinigameController.StartMinigame();
        }
    }

    private void ApplyImmediateUiState()
    {
        if (dialogueCanvas != null)
        {
            dialogueCanvas.SetActive(false);
        }

        if (drawingCanvas != null)
        {
            drawingCanvas.SetActive(false);
        }

        if (windowCleaningCanvas != null)
        {
            windowCleaningCanvas.SetActive(false);
        }

        if (candlesCanvas != null)
        {
            candlesCanvas.SetActive(false);
        }

        if (fridgeCanvas != null)
        {
            fridgeCanvas.SetActive(false);
        }

        if (booksCanvas != null)
        {
            booksCanvas.SetActive(false);
        }

        if (clockCanvas != null)
        {
            clockCanvas.SetActive(false);
        }

        if (creditsCanvas != null)
        {
            creditsCanvas.SetActive(false);
        }

        if (screamerCanvas != null)
        {
            screamerCanvas.SetActive(false);
        }

        // The guide object is forced active while every overlay canvas is hidden.
        if (guide != null && !guide.activeSelf)
        {
            guide.SetActive(true);
        }

        // Keeps the soup ingredients out of the room until OnFridgeIngredientsCollected shows
        // them.
        SetSoupIngredientsWorldActive(false);
    }
}
