/*
 * Drives the HUD from the main menu settings and the emulator's UI interface. UpdateHUD switches
 * the three widgets on or off and then rebuilds the timeline from the grouped history states. Each
 * timeline entry is a clone of a hidden template and calls back into HistoryReport, HistoryExit
 * and HistoryClick. The slider stores a frame index in rewindFrame, which RewindLoad uses later,
 * while pausing and stepping go to MasterExecutor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
/// <summary>
/// Shows the HUD widgets the settings allow and builds the history timeline: one HistoryWidget per
/// history state, newest first, coloured by its group; hovering one previews its screenshot. The
/// rewind widget's slider chooses a kept rewind frame (left the oldest, right the newest) and previews
/// it; its buttons load that frame, pause or resume the game, and step a frame forward or back.
/// </summary>
public class WidgetManager : MonoBehaviour
{
    public GameObject rewindWidget;
    public GameObject historyWidget;
    public GameObject enhancementWidget;
    public HistoryWidget historyEntry;
    public RawImage historyPreview;
    public TextMeshProUGUI historyPreviewText;
    public Slider rewindSlider;
    public RawImage rewindPreview;

    /// <summary>
    /// Holds only the clones, so the next refresh can destroy them; the template itself is never
    /// added.
    /// </summary>
    private List<HistoryWidget> historyEntries = new List<HistoryWidget>();
    /// <summary>
    /// The state whose screenshot is shown; HistoryExit clears it so the next hover reads the
    /// screenshot again.
    /// </summary>
    private EmuUIInterface.MemoryState previewState;
    /// <summary>
    /// Filled by GetHistorySaveSlots through ref, and used as "now" when HistoryReport computes a
    /// state's age.
    /// </summary>
    private float historyTimeElapsed;
    /// <summary>
    /// Set only by the slider, so it stays 0 until the slider first moves with frames kept.
    /// </summary>
    private int rewindFrame;

    void Start()
    {
        rewindSlider.onValueChanged.AddListener(RewindFrameChosen);
        UpdateHUD();
    }

    void OnEnable()
    {
        // OnEnable can run before the manager or its settings exist; Start calls UpdateHUD in that
        // case.
        if (MainMenuManager.Instance != null && MainMenuManager.Instance.mainMenuSettings != null)
        {
            UpdateHUD();
        }
    }

    public void UpdateHUD()
    {
        MainMenuManager.MainMenuSettings settings = MainMenuManager.Instance.mainMenuSettings;
        rewindWidget.SetActive(!settings.rewindWidgetDisabled);
        historyWidget.SetActive(!settings.historyWidgetDisabled);
        enhancementWidget.SetActive(!settings.enhanceWidgetDisabled);
        RefreshHistory();
    }

    void RefreshHistory()
    {
        foreach (HistoryWidget entry in historyEntries)
        {
            Destroy(entry.gameObject);
        }
        historyEntries = new List<HistoryWidget>();
        // The template stays hidden so only its clones appear in the timeline.
        historyEntry.gameObject.SetActive(false);
        HistoryExit();

        List<List<EmuUIInterface.MemoryState>> groups = MainMenuManager.Instance.uiInterface.GetHistorySaveSlots(ref historyTimeElapsed);
        int widgetNo = 0;
        for (int i = 0; i < groups.Count; i++)
        {
            // Older groups are darker.
            float shade = 1.0f - 0.2f * i;
            Color col = new Color(shade, shade, shade);
            foreach (EmuUIInterface.MemoryState state in groups[i])
            {
                HistoryWidget entry = Instantiate(historyEntry, historyEntry.transform.parent);
                // The count runs across all groups, so it gives the entry's place in the whole
                // timeline.
                entry.widgetNo = widgetNo;
                entry.widgetManager = this;
                entry.gameObject.SetActive(true);
                entry.Init(state, col);
                historyEntries.Add(entry);
                widgetNo++;
            }
        }
    }

    /// <summary>
    /// Moves the preview over the hovered widget; the screenshot and age are read once per state.
    /// </summary>
    public void HistoryReport(EmuUIInterface.MemoryState memState, Vector3 position)
    {
        if (memState != previewState)
        {
            previewState = memState;
            historyPreview.texture = memState.GetScreenshot();
            // Ages are whole seconds: elapsed 3725.8 with timer 0 gives 3725, shown as "01:02:05
            // ago". TimeSpan.Hours drops whole days.
            TimeSpan t = TimeSpan.FromSeconds((int)(historyTimeElapsed - memState.GetTimerValue()));
            historyPreviewText.text = string.Format("{0:D2}:{1:D2}:{2:D2} ago", t.Hours, t.Minutes, t.Seconds);
        }
        Vector3 previewPos = historyPreview.transform.position;
        // Only x follows the hovered widget; the preview keeps its own height and depth.
        historyPreview.transform.position = new Vector3(position.x, previewPos.y, previewPos.z);
        historyPreview.gameObject.SetActive(true);
    }

    public void HistoryExit()
    {
        previewState = null;
        historyPreview.gameObject.SetActive(false);
    }

    public void HistoryClick(EmuUIInterface.MemoryState memState)
    {
        HistoryExit();
        MainMenuManager.Instance.uiInterface.LoadHistoryFrame(memState);
    }

    public void RewindFrameChosen(float value)
    {
        int numFrames = MainMenuManager.Instance.uiInterface.GetNumRewindFrames();
        if (numFrames > 0)
        {
            // Value 1 gives frame 0 and value 0 gives numFrames - 1. With 10 frames, 0.25 gives
            // 0.75 * 9 = 6.75, rounded to 7.
            rewindFrame = Mathf.RoundToInt((1 - value) * (numFrames - 1));
            rewindPreview.texture = MainMenuManager.Instance.uiInterface.GetRewindPreviewFrame(rewindFrame);
        }
    }

    public void RewindLoad()
    {
        // Without kept frames, a stale rewindFrame is not loaded.
        if (MainMenuManager.Instance.uiInterface.GetNumRewindFrames() > 0)
        {
            MainMenuManager.Instance.uiInterface.LoadRewindFrame(rewindFrame);
        }
    }

    public void RewindPause()
    {
        MasterExecutor.Instance.PauseGame();
    }

    public void RewindResume()
    {
        MasterExecutor.Instance.ResumeGame();
    }

    public void RewindStepForward()
    {
        MasterExecutor.Instance.StepFrameForward();
    }

    public void RewindStepBackward()
    {
        MasterExecutor.Instance.StepFrameBackward();
    }
}
