/*
 * Shows the level-complete panel when LevelManager raises its completion event: it fills in the
 * run time and the five-slot best-time list, re-enables the buttons and fades the panel in. Awake
 * hides the panel at the start. The event subscription lasts from OnEnable to OnDisable, so it
 * exists only if LevelManager.Instance was already set when this component was enabled. Each
 * button hides the panel, locks all buttons and hands control back to LevelManager to load the
 * next level, restart the level or return to the main menu.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 关卡完成UI控制器
/// 挂载在LevelCompleteUI面板上，负责显示通关信息和处理按钮交互
/// </summary>
public class LevelCompleteUI : MonoBehaviour
{
    [Header("UI面板")]
    [Tooltip("通关UI面板（整体容器）")]
    public GameObject completionPanel;
    
    [Header("文本元素")]
    [Tooltip("本次通关用时")]
    public Text currentTimeText;
    [Tooltip("关卡标题 Text，显示你在 Inspector 里为该 Text 填好的内容，程序不会改写")]
    public Text levelInfoText;
    
    [Header("最佳时间记录")]
    [Tooltip("5个最佳时间记录的Text组件（按顺序）")]
    public Text[] bestTimeTexts = new Text[5];
    
    [Header("按钮")]
    [Tooltip("下一关按钮")]
    public Button nextButton;
    [Tooltip("重新开始按钮（可选）")]
    public Button restartButton;
    [Tooltip("返回主菜单按钮（可选）")]
    public Button mainMenuButton;
    
    [Header("动画")]
    [Tooltip("UI淡入时间")]
    public float fadeInDuration = 0.5f;
    
    /// <summary>
    /// Taken from completionPanel, or added to it, in Awake; it stays null only when
    /// completionPanel is unassigned, and every use checks for that.
    /// </summary>
    private CanvasGroup canvasGroup;
    /// <summary>
    /// Seconds of unscaled time since the current fade began; StartFadeIn resets it to zero.
    /// </summary>
    private float fadeTimer = 0f;
    /// <summary>
    /// True from StartFadeIn until Update reaches full alpha or HideUI runs.
    /// </summary>
    private bool isFading = false;
    
    private void Awake()
    {
        // 获取CanvasGroup用于淡入动画
        canvasGroup = completionPanel?.GetComponent<CanvasGroup>();
        // A panel without a CanvasGroup gets one, so an assigned panel always has an alpha for the
        // fade to drive.
        if (canvasGroup == null && completionPanel != null)
        {
            canvasGroup = completionPanel.AddComponent<CanvasGroup>();
        }
        
        // 默认隐藏UI
        HideUI();
    }
    
    private void Start()
    {
        // 绑定按钮事件
        if (nextButton != null)
        {
            nextButton.onClick.AddListener(OnNextClicked);
        }
        
        if (restartButton != null)
        {
            restartButton.onClick.AddListener(OnRestartClicked);
        }
        
        if (mainMenuButton != null)
        {
            mainMenuButton.onClick.AddListener(OnMainMenuClicked);
        }
    }
    
    private void OnEnable()
    {
        // 订阅关卡完成事件
        if (LevelManager.Instance != null)
        {
            // If LevelManager.Instance is still null here because its Awake has not run yet, no
            // subscription is made, and the completion event goes unheard until this component is
            // enabled again.
            LevelManager.Instance.OnLevelCompleted += OnLevelCompleted;
        }
    }
    
    private void OnDisable()
    {
        // 取消订阅
        if (LevelManager.Instance != null)
        {
            LevelManager.Instance.OnLevelCompleted -= OnLevelCompleted;
        }
    }
    
    private void Update()
    {
        // 处理淡入动画
        if (isFading)
        {
            // Unscaled time is required because LevelManager.CompleteLevel sets Time.timeScale to
            // 0 just before raising the event, so scaled delta time would stay at zero and the
            // fade would never advance. With fadeInDuration 0.5, alpha is 0.5 after 0.25 s.
            fadeTimer += Time.unscaledDeltaTime;
            float alpha = Mathf.Clamp01(fadeTimer / fadeInDuration);
            
            if (canvasGroup != null)
            {
                canvasGroup.alpha = alpha;
            }
            
            // Clamp01 caps alpha at 1, so the fade ends on the first frame the timer reaches
            // fadeInDuration.
            if (alpha >= 1f)
            {
                isFading = false;
            }
        }
    }
    
    /// <summary>
    /// 关卡完成时的回调
    /// </summary>
    private void OnLevelCompleted(int levelIndex, float completionTime)
    {
        ShowCompletionUI(levelIndex, completionTime);
    }
    
    /// <summary>
    /// 显示通关UI
    /// </summary>
    public void ShowCompletionUI(int levelIndex, float completionTime)
    {
        // 显示UI面板
        if (completionPanel != null)
        {
            completionPanel.SetActive(true);
        }
        
        // 显示当前用时
        if (currentTimeText != null)
        {
            // completionTime is the GameTimer reading that LevelGoal passed to CompleteLevel.
            currentTimeText.text = GameTimer.FormatTime(completionTime);
        }
        
        // （关卡标题仍由 Inspector 控制，留空时你可在编辑器里自己设置，不做自动写入）
        
        // 显示最佳时间记录
        UpdateBestTimes(levelIndex);
        
        // 启用按钮
        EnableAllButtons();
        
        // 开始淡入动画
        StartFadeIn();
        
        // levelIndex is zero-based, so index 0 is logged as level 1.
        Debug.Log($"[LevelCompleteUI] 显示通关UI - 关卡{levelIndex + 1}, 用时{completionTime:F2}秒");
    }

    
    /// <summary>
    /// 更新最佳时间显示
    /// </summary>
    private void UpdateBestTimes(int levelIndex)
    {
        // Without a LevelManager, the best-time texts keep whatever they showed before.
        if (LevelManager.Instance == null)
        {
            return;
        }
        
        // CompleteLevel saves the new time before raising the event, so this list already includes
        // the run just finished. It is sorted fastest first and holds zero to five entries.
        float[] bestTimes = LevelManager.Instance.GetBestTimes(levelIndex);
        
        for (int i = 0; i < bestTimeTexts.Length; i++)
        {
            if (bestTimeTexts[i] == null)
            {
                continue;
            }
            
            // Slots past the stored records still show, with a dash placeholder. With two records
            // and five Texts, places 1 and 2 show times and places 3 to 5 show '--:--.--'.
            if (i < bestTimes.Length)
            {
                // 有这一名次的记录
                bestTimeTexts[i].text = $"{i + 1}. {GameTimer.FormatTime(bestTimes[i])}";
                bestTimeTexts[i].gameObject.SetActive(true);
            }
            else
            {
                // 没有这一名次的记录
                bestTimeTexts[i].text = $"{i + 1}. --:--.--";
                bestTimeTexts[i].gameObject.SetActive(true);
            }
        }
    }
    
    /// <summary>
    /// 开始淡入动画
    /// </summary>
    private void StartFadeIn()
    {
        if (canvasGroup != null)
        {
            // Resetting alpha to 0 means a repeated completion restarts the fade from fully
            // transparent rather than from the previous value.
            canvasGroup.alpha = 0f;
        }
        
        fadeTimer = 0f;
        isFading = true;
    }
    
    /// <summary>
    /// 隐藏UI
    /// </summary>
    public void HideUI()
    {
        if (completionPanel != null)
        {
            // Awake also calls HideUI, so the panel starts inactive whatever its state in the
            // scene.
            completionPanel.SetActive(false);
        }
        
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 0f;
        }
        
        // Stops any running fade, so Update cannot raise alpha on a hidden panel.
        isFading = false;
    }
    
    /// <summary>
    /// 禁用所有按钮（防止重复点击）
    /// </summary>
    private void DisableAllButtons()
    {
        if (nextButton != null) nextButton.interactable = false;
        if (restartButton != null) restartButton.interactable = false;
        if (mainMenuButton != null) mainMenuButton.interactable = false;
    }
    
    /// <summary>
    /// 启用所有按钮
    /// </summary>
    private void EnableAllButtons()
    {
        if (nextButton != null) nextButton.interactable = true;
        if (restartButton != null) restartButton.interactable = true;
        if (mainMenuButton != null) mainMenuButton.interactable = true;
    }
    
    /// <summary>
    /// Next按钮点击事件
    /// </summary>
    private void OnNextClicked()
    {
        Debug.Log("[LevelCompleteUI] Next按钮被点击");
        // Buttons are locked before the scene change starts, so extra clicks during the load
        // cannot start a second load. ShowCompletionUI re-enables them the next time the panel
        // opens.
        DisableAllButtons();
        HideUI();
        
        if (LevelManager.Instance != null)
        {
            // On the last level, LoadNextLevel goes to the main menu instead.
            LevelManager.Instance.LoadNextLevel();
        }
    }
    
    /// <summary>
    /// Restart按钮点击事件
    /// </summary>
    private void OnRestartClicked()
    {
        Debug.Log("[LevelCompleteUI] Restart按钮被点击");
        DisableAllButtons();
        HideUI();
        
        if (LevelManager.Instance != null)
        {
            LevelManager.Instance.RestartCurrentLevel();
        }
    }
    
    /// <summary>
    /// MainMenu按钮点击事件
    /// </summary>
    private void OnMainMenuClicked()
    {
        Debug.Log("[LevelCompleteUI] MainMenu按钮被点击");
        DisableAllButtons();
        HideUI();
        
        if (LevelManager.Instance != null)
        {
            // LoadMainMenu sets timeScale back to 1 before loading, which undoes the pause from
            // CompleteLevel.
            LevelManager.Instance.LoadMainMenu();
        }
    }
    
    private void OnDestroy()
    {
        // 清理按钮监听
        if (nextButton != null)
        {
            // Listeners are removed here rather than in OnDisable because Start adds them only
            // once.
            nextButton.onClick.RemoveListener(OnNextClicked);
        }
        
        if (restartButton != null)
        {
            restartButton.onClick.RemoveListener(OnRestartClicked);
        }
        
        if (mainMenuButton != null)
        {
            mainMenuButton.onClick.RemoveListener(OnMainMenuClicked);
        }
    }
}
