/*
 * A persistent singleton stopwatch: while IsRunning, Update adds frame time to CurrentTime and
 * raises OnTimeUpdated. LevelManager's OnLevelStarted restarts it from zero and OnLevelCompleted
 * stops it. The LevelManager instance can change between scenes, so the handlers are re-attached
 * on every sceneLoaded. Loading the main menu scene stops a running timer, and Start begins timing
 * at once if a level is already active.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 游戏内计时器
/// 
/// - 在关卡开始时开始计时
/// - 在关卡完成时停止计时
/// </summary>
public class GameTimer : MonoBehaviour
{
    /// <summary>
    /// 计时器单例
    /// </summary>
    public static GameTimer Instance { get; private set; }
    
    /// <summary>
    /// 当前经过的时间（秒）
    /// </summary>
    public float CurrentTime { get; private set; }
    
    /// <summary>
    /// 是否正在计时
    /// </summary>
    public bool IsRunning { get; private set; }
    
    /// <summary>
    /// 计时更新事件
    /// </summary>
    public event System.Action<float> OnTimeUpdated;
    
    private void Awake()
    {
        // 单例模式
        if (Instance != null && Instance != this)
        {
            // A duplicate destroys itself, and the first timer persists across scenes.
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }
    
    /// <summary>
    /// If LevelManager.Instance is still null here, only sceneLoaded is hooked, and the level
    /// events attach on the next scene load.
    /// </summary>
    private void Start()
    {
        // 订阅关卡事件
        SubscribeToEvents();
        
        // 如果已经在关卡中（场景重载后），立即开始计时
        if (LevelManager.Instance != null && 
            LevelManager.Instance.CurrentLevelIndex >= 0 && 
            LevelManager.Instance.IsLevelActive)
        {
            StartTimer();
            Debug.Log("[GameTimer] 检测到已在关卡中，自动开始计时");
        }
    }
    
    private void OnDestroy()
    {
        UnsubscribeFromEvents();
        
        if (Instance == this)
        {
            Instance = null;
        }
    }
    
    /// <summary>
    /// 订阅LevelManager事件
    /// </summary>
    private void SubscribeToEvents()
    {
        // Removing a handler that is not attached does nothing, so remove-then-add leaves exactly
        // one subscription however often this runs.
        if (LevelManager.Instance != null)
        {
            // 先移除旧的订阅，防止重复订阅
            LevelManager.Instance.OnLevelStarted -= OnLevelStarted;
            LevelManager.Instance.OnLevelCompleted -= OnLevelCompleted;
            
            // 重新订阅
            LevelManager.Instance.OnLevelStarted += OnLevelStarted;
            LevelManager.Instance.OnLevelCompleted += OnLevelCompleted;
        }
        
        // 订阅场景加载事件
        SceneManager.sceneLoaded += OnSceneLoaded;
    }
    
    /// <summary>
    /// 取消订阅LevelManager事件
    /// </summary>
    private void UnsubscribeFromEvents()
    {
        if (LevelManager.Instance != null)
        {
            LevelManager.Instance.OnLevelStarted -= OnLevelStarted;
            LevelManager.Instance.OnLevelCompleted -= OnLevelCompleted;
        }
        
        // 取消场景加载事件订阅
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }
    
    /// <summary>
    /// 场景加载完成时重新订阅事件
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // 重新订阅关卡事件（防止场景切换后订阅丢失）
        if (LevelManager.Instance != null)
        {
            // 先移除再订阅，防止重复
            LevelManager.Instance.OnLevelStarted -= OnLevelStarted;
            LevelManager.Instance.OnLevelCompleted -= OnLevelCompleted;
            LevelManager.Instance.OnLevelStarted += OnLevelStarted;
            LevelManager.Instance.OnLevelCompleted += OnLevelCompleted;

            // 回到主菜单时停止计时（离开关卡时放行的预加载关卡会开始计时）
            if (IsRunning && scene.name == LevelManager.Instance.mainMenuSceneName)
                StopTimer();
        }
    }
    
    private void Update()
    {
        // 如果正在计时，更新时间
        if (IsRunning)
        {
            // Uses scaled Time.deltaTime, so a timeScale of 0 freezes the count.
            CurrentTime += Time.deltaTime;
            // Raised every frame while running, carrying the running total.
            OnTimeUpdated?.Invoke(CurrentTime);
        }
    }
    
    /// <summary>
    /// 关卡开始时的回调
    /// </summary>
    private void OnLevelStarted(int levelIndex)
    {
        StartTimer();
    }
    
    /// <summary>
    /// 关卡完成时的回调
    /// </summary>
    private void OnLevelCompleted(int levelIndex, float time)
    {
        // The index and time arguments are ignored; the count stays readable in CurrentTime.
        StopTimer();
    }
    
    /// <summary>
    /// 开始计时
    /// </summary>
    public void StartTimer()
    {
        // Each start resets to zero, including a repeated OnLevelStarted.
        CurrentTime = 0f;
        IsRunning = true;
        Debug.Log("[GameTimer] 计时开始");
    }
    
    /// <summary>
    /// 停止计时
    /// </summary>
    public void StopTimer()
    {
        IsRunning = false;
        Debug.Log($"[GameTimer] 计时停止: {CurrentTime:F2}秒");
    }
    
    /// <summary>
    /// 暂停计时
    /// </summary>
    public void PauseTimer()
    {
        // Same as StopTimer but without the log; ResumeTimer continues from the stored time
        // without resetting it.
        IsRunning = false;
    }
    
    /// <summary>
    /// 恢复计时
    /// </summary>
    public void ResumeTimer()
    {
        IsRunning = true;
    }
    
    /// <summary>
    /// 重置计时器
    /// </summary>
    public void ResetTimer()
    {
        CurrentTime = 0f;
        IsRunning = false;
    }
    
    /// <summary>
    /// 获取格式化后的时间字符串（分:秒.百分之一秒）
    /// </summary>
    public string GetFormattedTime()
    {
        return FormatTime(CurrentTime);
    }
    
    /// <summary>
    /// 格式化时间
    /// </summary>
    /// <param name="timeInSeconds">秒数</param>
    /// <returns>格式化后的字符串</returns>
    public static string FormatTime(float timeInSeconds)
    {
        // Minutes are not wrapped into hours, so 3725 s formats as "62:05.00".
        int minutes = Mathf.FloorToInt(timeInSeconds / 60f);
        int seconds = Mathf.FloorToInt(timeInSeconds % 60f);
        // Hundredths of a second: 75.456 seconds gives "01:15.45".
        int hundredths = Mathf.FloorToInt((timeInSeconds * 100f) % 100f);
        
        // Each part is zero-padded to at least two digits.
        return $"{minutes:00}:{seconds:00}.{hundredths:00}";
    }
}
