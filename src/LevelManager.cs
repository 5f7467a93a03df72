/*
 * Keeps a single manager alive across scene loads. It maps scene names to level indices, runs
 * level start, completion and scene switching, and stores the five fastest times per level in
 * PlayerPrefs. Every scene load, including the scene open at Awake, passes through OnSceneLoaded,
 * which clears load and preload state and calls StartLevel for level scenes. StartLevel unpauses
 * the game and, after preloadDelay, starts loading the following scene with activation held back.
 * LoadNextLevel activates that held load when it matches; otherwise LoadSceneAsyncCoroutine
 * releases it and loads the requested scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 关卡管理器（单例，跨场景持久化）
/// 负责管理主菜单、关卡切换和进度记录
/// 挂载在MainMenu场景的空GameObject上
/// </summary>
public class LevelManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later duplicates destroy themselves in Awake.
    /// </summary>
    public static LevelManager Instance { get; private set; }

    [Header("场景配置")] [Tooltip("主菜单场景名称")]
    public string mainMenuSceneName = "MainMenu";

    [Tooltip("关卡场景名称列表（按顺序）")] public string[] levelSceneNames = new[] { "Level1", "Level2" };

    [Header("异步加载配置")] [Tooltip("是否启用预加载下一关")]
    public bool enablePreloading = true;

    [Tooltip("预加载延迟时间（进入关卡后多久开始预加载）")]
    public float preloadDelay = 2f;

    [Header("过渡效果")] [Tooltip("是否启用黑屏过渡")]
    public bool enableFadeTransition = true;

    // 当前关卡索引（从0开始，-1表示主菜单）
    public int CurrentLevelIndex { get; private set; } = -1;

    // 是否正在进行异步加载
    public bool IsLoading { get; private set; }

    // 当前加载进度（0-1）
    public float LoadingProgress { get; private set; }

    // 预加载的场景操作
    private AsyncOperation preloadedOperation;
    /// <summary>
    /// Level index of the held preload, or -1 when no preload is held or the held scene is the main
    /// menu.
    /// </summary>
    private int preloadedLevelIndex = -1;

    [Header("数据存储Key")] [Tooltip("PlayerPrefs存储前缀")]
    public string saveKeyPrefix = "LevelTime_";

    // 当前关卡是否已开始计时
    public bool IsLevelActive { get; private set; }

    // 是否已预加载下一关
    public bool IsNextLevelPreloaded { get; private set; }

    // 场景加载事件
    public event System.Action<int, float> OnLevelCompleted;
    public event System.Action<int> OnLevelStarted;
    public event System.Action<string> OnSceneLoadStarted;
    public event System.Action<float> OnSceneLoadProgress;
    public event System.Action<string> OnSceneLoadCompleted;

    private void Awake()
    {
        // 单例模式实现
        if (Instance != null && Instance != this)
        {
            // A second LevelManager, such as the one placed in the MainMenu scene when play
            // returns to it, is removed so only the persistent instance survives.
            Destroy(gameObject);
            return;
        }

        Instance = this;
        // DontDestroyOnLoad keeps this object and its coroutines alive across scene changes.
        // sceneLoaded does not fire for the scene already open, so Awake calls OnSceneLoaded for
        // that scene itself, which starts the level when play begins directly in a level scene.
        DontDestroyOnLoad(gameObject);

        // 订阅场景加载完成事件
        SceneManager.sceneLoaded += OnSceneLoaded;

        // 初始化当前场景状态
        OnSceneLoaded(SceneManager.GetActiveScene(), LoadSceneMode.Single);
    }

    private void OnDestroy()
    {
        // 取消订阅
        SceneManager.sceneLoaded -= OnSceneLoaded;

        // Only the registered instance clears Instance, so destroying a duplicate does not erase
        // the real one.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// 场景加载完成回调
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        string sceneName = scene.name;

        // 重置加载状态
        IsLoading = false;
        LoadingProgress = 1f;

        // 清理预加载状态
        preloadedOperation = null;
        // The preload reference is dropped after every load, so a preload only serves the level
        // that started it; StartLevel begins a fresh one.
        preloadedLevelIndex = -1;
        IsNextLevelPreloaded = false;

        // 判断是主菜单还是关卡
        if (sceneName == mainMenuSceneName)
        {
            CurrentLevelIndex = -1;
            IsLevelActive = false;

            // 确保时间流逝正常（UI交互需要）
            Time.timeScale = 1f;
        }
        else
        {
            // 查找是否是关卡场景
            for (int i = 0; i < levelSceneNames.Length; i++)
            {
                // A scene that matches neither the menu name nor any level name leaves
                // CurrentLevelIndex and IsLevelActive unchanged and starts nothing.
                if (levelSceneNames[i] == sceneName)
                {
                    CurrentLevelIndex = i;
                    StartLevel();
                    break;
                }
            }
        }

        // 触发场景加载完成事件
        OnSceneLoadCompleted?.Invoke(sceneName);
    }

    /// <summary>
    /// 开始第一关（从主菜单调用）
    /// </summary>
    public void StartGame()
    {
        LoadLevelAsync(0);
    }

    /// <summary>
    /// 加载指定关卡（按索引，从0开始）
    /// </summary>
    public void LoadLevel(int levelIndex)
    {
        LoadLevelAsync(levelIndex);
    }

    /// <summary>
    /// 异步加载指定关卡
    /// </summary>
    public void LoadLevelAsync(int levelIndex)
    {
        // Out-of-range indices are logged and ignored; with two levels, LoadLevel(2) loads
        // nothing.
        if (levelIndex < 0 || levelIndex >= levelSceneNames.Length)
        {
            Debug.LogError($"[LevelManager] 无效的关卡索引: {levelIndex}");
            return;
        }

        StartCoroutine(LoadSceneAsyncCoroutine(levelSceneNames[levelIndex]));
    }

    /// <summary>
    /// 加载下一关（通关UI调用）
    /// </summary>
    public void LoadNextLevel()
    {
        int nextIndex = CurrentLevelIndex + 1;

        // With two levels, index 1 gives a next index of 2, which is past the end, so the main
        // menu loads.
        if (nextIndex >= levelSceneNames.Length)
        {
            // 已经是最后一关，返回主菜单
            LoadMainMenuAsync();
            return;
        }

        // 如果下一关已经预加载，直接激活
        if (IsNextLevelPreloaded && preloadedOperation != null && preloadedLevelIndex == nextIndex)
        {
            ActivatePreloadedScene();
        }
        else
        {
            // 否则正常加载
            LoadLevelAsync(nextIndex);
        }
    }

    /// <summary>
    /// 返回主菜单
    /// </summary>
    public void LoadMainMenu()
    {
        LoadMainMenuAsync();
    }

    /// <summary>
    /// 异步返回主菜单
    /// </summary>
    public void LoadMainMenuAsync()
    {
        // 确保主菜单阶段时间正常流逝
        Time.timeScale = 1f;
        StartCoroutine(LoadSceneAsyncCoroutine(mainMenuSceneName));
    }

    /// <summary>
    /// 重新开始当前关卡
    /// </summary>
    public void RestartCurrentLevel()
    {
        // On the main menu, CurrentLevelIndex is -1, so nothing is loaded.
        if (CurrentLevelIndex >= 0)
        {
            LoadLevelAsync(CurrentLevelIndex);
        }
    }

    /// <summary>
    /// 退出游戏
    /// </summary>
    public void QuitGame()
    {
        Application.Quit();
    }

    /// <summary>
    /// 异步加载场景协程
    /// </summary>
    private System.Collections.IEnumerator LoadSceneAsyncCoroutine(string sceneName)
    {
        // 设置加载状态
        IsLoading = true;
        LoadingProgress = 0f;

        // 确保主菜单/过渡阶段时间正常流逝（UI按钮需要交互）
        Time.timeScale = 1f;

        // 触发加载开始事件
        OnSceneLoadStarted?.Invoke(sceneName);

        Debug.Log($"[LevelManager] 开始异步加载场景: {sceneName}");

        // 如果启用过渡效果，先播放淡出动画
        if (enableFadeTransition && ScreenFader.Instance != null)
        {
            ScreenFader.Instance.FadeOut();

            // 等待淡出完成
            yield return new WaitForSecondsRealtime(ScreenFader.Instance.fadeOutDuration);
        }

        // 预加载的场景停在90%时会让之后的加载一直排在它后面，先放行它，本次加载随后替换它
        if (preloadedOperation != null)
            preloadedOperation.allowSceneActivation = true;

        // 开始异步加载
        AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName);
        // Activation is allowed at once, so the new scene replaces the current one as soon as it
        // is ready.
        operation.allowSceneActivation = true;

        // 等待加载完成
        while (!operation.isDone)
        {
            // Unity的progress在0.9时表示加载完成但未激活
            // Dividing by 0.9 maps Unity's load range to 0–1, for example a raw progress of 0.45
            // shows as 0.5.
            LoadingProgress = Mathf.Clamp01(operation.progress / 0.9f);

            // 触发进度事件
            OnSceneLoadProgress?.Invoke(LoadingProgress);

            // Progress is updated once per frame until the operation finishes.
            yield return null;
        }

        // 确保进度为100%
        LoadingProgress = 1f;

        // 清除加载状态（这个会在OnSceneLoaded中也被清除）
        IsLoading = false;

        // 播放淡入动画
        if (enableFadeTransition && ScreenFader.Instance != null)
        {
            // This object survives the scene change, so the coroutine carries on into the new
            // scene and fades in there.
            ScreenFader.Instance.FadeIn();
        }
    }

    /// <summary>
    /// 开始当前关卡
    /// </summary>
    private void StartLevel()
    {
        // Called only from OnSceneLoaded for a scene found in levelSceneNames; this flag is what
        // lets CompleteLevel accept a completion.
        IsLevelActive = true;

        // 恢复游戏时间（UI完成后暂停，关卡开始时恢复）
        Time.timeScale = 1f;

        // 触发关卡开始事件
        OnLevelStarted?.Invoke(CurrentLevelIndex);

        // 切换到游戏BGM
        if (BGMManager.Instance != null)
        {
            BGMManager.Instance.PlayGameBGM();
        }

        Debug.Log($"[LevelManager] 关卡 {CurrentLevelIndex + 1} 开始");

        // 启动预加载协程
        if (enablePreloading)
        {
            // Each level start launches one preload coroutine, and its checks drop the preload if
            // the level changes during the delay.
            StartCoroutine(PreloadNextLevelCoroutine());
        }
    }

    /// <summary>
    /// 预加载下一关协程
    /// </summary>
    private System.Collections.IEnumerator PreloadNextLevelCoroutine()
    {
        // With levels Level1 and Level2: in Level1, nextIndex is 1 and Level2 is preloaded; in
        // Level2, nextIndex is 2, which is past the end, so the main menu is preloaded with index
        // -1.
        int nextIndex = CurrentLevelIndex + 1;

        if (nextIndex >= levelSceneNames.Length)
        {
            // 是最后一关，预加载主菜单
            yield return new WaitForSeconds(preloadDelay);
            // 等待期间已换了关卡（放行的预加载场景也会开始关卡）：不再预加载
            if (CurrentLevelIndex + 1 != nextIndex) yield break;
            yield return StartCoroutine(PreloadSceneCoroutine(mainMenuSceneName, -1));
        }
        else
        {
            // 预加载下一关
            yield return new WaitForSeconds(preloadDelay);
            // Both branches wait in scaled time, so if the level is finished within preloadDelay,
            // the wait stalls until timeScale returns to 1.
            if (CurrentLevelIndex + 1 != nextIndex) yield break;
            yield return StartCoroutine(PreloadSceneCoroutine(levelSceneNames[nextIndex], nextIndex));
        }
    }

    /// <summary>
    /// 预加载场景协程（不激活）
    /// </summary>
    private System.Collections.IEnumerator PreloadSceneCoroutine(string sceneName, int levelIndex)
    {
        Debug.Log($"[LevelManager] 开始预加载场景: {sceneName}");

        // This load starts at once and runs alongside play in the current scene.
        preloadedOperation = SceneManager.LoadSceneAsync(sceneName);
        preloadedOperation.allowSceneActivation = false; // 暂不激活
        preloadedLevelIndex = levelIndex;

        // 等待到90%（Unity的预加载上限）
        while (preloadedOperation.progress < 0.9f)
        {
            yield return null;
        }

        // With activation held back, progress stops at 0.9, so reaching it means the scene is
        // ready. LoadNextLevel uses this flag only once it is set.
        IsNextLevelPreloaded = true;
        Debug.Log($"[LevelManager] 场景预加载完成: {sceneName}");
    }

    /// <summary>
    /// 激活预加载的场景
    /// </summary>
    private void ActivatePreloadedScene()
    {
        // Does nothing when no preload is held.
        if (preloadedOperation != null)
        {
            Debug.Log("[LevelManager] 激活预加载的场景");

            // 确保时间正常流逝
            Time.timeScale = 1f;

            // 设置加载状态（虽然是预加载激活，但也要标记为正在加载）
            IsLoading = true;

            // 如果启用过渡效果，播放淡出动画
            if (enableFadeTransition && ScreenFader.Instance != null)
            {
                StartCoroutine(ActivatePreloadedWithFade());
            }
            else
            {
                // 直接激活场景
                preloadedOperation.allowSceneActivation = true;
            }
        }
    }

    /// <summary>
    /// 带淡出效果的预加载场景激活
    /// </summary>
    private System.Collections.IEnumerator ActivatePreloadedWithFade()
    {
        // 播放淡出动画
        ScreenFader.Instance.FadeOut();

        // 等待淡出完成
        yield return new WaitForSecondsRealtime(ScreenFader.Instance.fadeOutDuration);

        // 激活场景（场景加载完成时 OnSceneLoaded 会清空 preloadedOperation，先保存引用）
        AsyncOperation operation = preloadedOperation;
        operation.allowSceneActivation = true;

        // 等待场景完全加载
        while (!operation.isDone)
        {
            yield return null;
        }

        // 播放淡入动画
        ScreenFader.Instance.FadeIn();
    }

    /// <summary>
    /// 玩家到达终点，触发通关流程
    /// </summary>
    public void CompleteLevel(float completionTime)
    {
        // Only the first completion after a level start counts; later calls, such as those from a
        // repeatable goal, are ignored.
        if (!IsLevelActive)
        {
            return;
        }

        IsLevelActive = false;

        // 暂停游戏
        Time.timeScale = 0f;

        // 禁用玩家控制器
        FPSMotor player = FindObjectOfType<FPSMotor>();
        // FindObjectOfType returns a single instance, so only one motor and one look component are
        // disabled.
        if (player != null)
        {
            player.enabled = false;
        }

        // 禁用相机旋转
        FPSLook look = FindObjectOfType<FPSLook>();
        if (look != null)
        {
            look.enabled = false;
        }

        // 释放鼠标
        Cursor.lockState = CursorLockMode.None;
        // Unlocking and showing the cursor lets the player click the completion buttons. The time
        // is saved next, before OnLevelCompleted fires, so listeners that read GetBestTimes
        // already see it.
        Cursor.visible = true;

        // 保存最佳时间
        SaveBestTime(CurrentLevelIndex, completionTime);

        // 触发回调事件
        OnLevelCompleted?.Invoke(CurrentLevelIndex, completionTime);

        Debug.Log($"[LevelManager] 关卡 {CurrentLevelIndex + 1} 完成，用时: {completionTime:F2}秒");
    }

    /// <summary>
    /// 保存最佳时间（每关最多保存前5名）
    /// </summary>
    public void SaveBestTime(int levelIndex, float time)
    {
        // 获取现有记录
        float[] existingTimes = GetBestTimes(levelIndex);

        // 添加新时间并排序
        List<float> timeList = new List<float>(existingTimes);
        // Sort orders ascending, so lower times rank higher. For example, stored 10, 12, 15, 20,
        // 25 plus a new 11 sort to 10, 11, 12, 15, 20, 25; only the first five are written back,
        // so 25 is dropped.
        timeList.Add(time);
        timeList.Sort();

        // 只保留前5名
        int recordCount = Mathf.Min(5, timeList.Count);

        // 保存每一名的时间
        for (int i = 0; i < 5; i++)
        {
            // Keys are the prefix, the level index, an underscore and the rank, for example
            // LevelTime_0_2 for third place in the first level.
            string key = $"{saveKeyPrefix}{levelIndex}_{i}";

            // Ranks past the record count are deleted, so no stale key from an earlier save
            // remains.
            if (i < recordCount)
            {
                PlayerPrefs.SetFloat(key, timeList[i]);
            }
            else
            {
                // 如果记录不足5个，删除多余的key
                PlayerPrefs.DeleteKey(key);
            }
        }

        PlayerPrefs.Save();
    }

    /// <summary>
    /// 获取指定关卡的最佳时间记录（返回所有已保存的最优时间）
    /// </summary>
    public float[] GetBestTimes(int levelIndex)
    {
        List<float> times = new List<float>();

        for (int i = 0; i < 5; i++)
        {
            string key = $"{saveKeyPrefix}{levelIndex}_{i}";
            // Missing ranks are skipped, so the result is compacted: it may be shorter than five,
            // or empty for an unplayed level.
            if (PlayerPrefs.HasKey(key))
            {
                times.Add(PlayerPrefs.GetFloat(key));
            }
        }

        return times.ToArray();
    }

    /// <summary>
    /// 清空所有记录
    /// </summary>
    public void ClearAllRecords()
    {
        // Only indices within levelSceneNames are cleared; records under other indices or another
        // saveKeyPrefix remain.
        for (int level = 0; level < levelSceneNames.Length; level++)
        {
            for (int rank = 0; rank < 5; rank++)
            {
                string key = $"{saveKeyPrefix}{level}_{rank}";
                PlayerPrefs.DeleteKey(key);
            }
        }

        PlayerPrefs.Save();
    }

    /// <summary>
    /// 检查是否是最后一关
    /// </summary>
    public bool IsLastLevel()
    {
        // On the main menu, index -1 gives false; with two levels, index 1 gives true.
        return CurrentLevelIndex >= levelSceneNames.Length - 1;
    }

    /// <summary>
    /// 获取关卡总数
    /// </summary>
    public int GetTotalLevels()
    {
        return levelSceneNames.Length;
    }
}
