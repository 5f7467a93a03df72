using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 计时器 UI 显示
/// 这个脚本必须附加到 UI Canvas 中的一个 GameObject 上
/// 用于在屏幕上显示游戏完成时间
/// </summary>
public class TimerUI : MonoBehaviour
{
    // ========== Inspector 可调参数 ==========

    [Header("UI引用（必须）")]
    [Tooltip("显示时间的Text组件")]
    public Text timerText;

    [Header("UI引用（可选）")]
    [Tooltip("计时器面板（可选，用于显示/隐藏整个面板）")]
    public GameObject timerPanel;

    [Header("显示设置")]
    [Tooltip("是否始终显示（即使计时器未运行）")]
    public bool alwaysShow = true;

    // ========== Unity 生命周期 ==========

    void Start()
    {
        // 初始化显示状态
        if (timerText != null)
        {
            // The zero-time text is shown from the first frame, before any GameTimer exists to
            // update it.
            timerText.text = GameTimer.FormatTime(0f);
        }

        // 确保 UI 可见
        SetVisible(true);
    }

    void Update()
    {
        // With no GameTimer instance, the text keeps its last value and visibility is left as it
        // is.
        if (GameTimer.Instance != null)
        {
            // 更新时间显示
            float currentTime = GameTimer.Instance.CurrentTime;
            UpdateDisplay(currentTime);

            // 根据计时器状态控制显示/隐藏
            if (!alwaysShow)
            {
                // Start forced the timer visible, so with alwaysShow off it is hidden only once an
                // Update sees a stopped timer.
                SetVisible(GameTimer.Instance.IsRunning);
            }
        }
    }

    // ========== 显示控制 ==========

    /// <summary>
    /// 更新时间显示
    /// </summary>
    private void UpdateDisplay(float time)
    {
        if (timerText != null)
        {
            timerText.text = GameTimer.FormatTime(time);
        }
    }

    /// <summary>
    /// 设置 UI 可见性
    /// </summary>
    private void SetVisible(bool visible)
    {
        // 如果有面板引用，控制整个面板的显示
        if (timerPanel != null)
        {
            // The activeSelf check skips calling SetActive on frames where nothing changes.
            if (timerPanel.activeSelf != visible)
            {
                timerPanel.SetActive(visible);
            }
        }
        // 否则只控制 Text 组件（但这通常不是推荐做法）
        else if (timerText != null && timerText.gameObject.activeSelf != visible)
        {
            // timerText must not sit on this script's own GameObject, or hiding it would also stop
            // Update from ever showing it again.
            timerText.gameObject.SetActive(visible);
        }
    }

    /// <summary>
    /// 手动显示计时器（可通过事件或代码调用）
    /// </summary>
    public void Show()
    {
        SetVisible(true);
    }

    /// <summary>
    /// 手动隐藏计时器（可通过事件或代码调用）
    /// </summary>
    public void Hide()
    {
        SetVisible(false);
    }
}
