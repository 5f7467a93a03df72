/*
 * Runs the main menu. Play locks both buttons, fades the menu panel out, shows the optional
 * loading panel and asks LevelManager to load the first level; Exit quits. Loading progress
 * reaches the progress bar and percentage text through LevelManager's OnSceneLoadProgress event,
 * which is subscribed from OnEnable to OnDisable. Start also makes sure time runs and starts the
 * menu music.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 主菜单UI控制器
/// 挂载在MainMenuUI的RootPanel上，负责按钮交互逻辑
/// </summary>
public class MainMenuUI : MonoBehaviour
{
	[Header("按钮引用")]
	[Tooltip("开始游戏按钮")]
	public Button playButton;
	
	[Tooltip("退出游戏按钮")]
	public Button exitButton;
	
	[Header("UI容器")]
	[Tooltip("主菜单UI面板（点击Play后会隐藏）")]
	public GameObject menuPanel;
	
	[Tooltip("加载中显示的UI（可选）")]
	public GameObject loadingPanel;
	
	[Tooltip("加载进度条（可选）")]
	public Slider loadingProgressBar;
	
	[Tooltip("加载进度文本（可选）")]
	public Text loadingProgressText;
	
	[Header("过渡设置")]
	[Tooltip("点击Play后的淡出时间")]
	public float fadeOutDuration = 0.3f;
	
	/// <summary>
	/// Added to menuPanel in Start if missing; it stays null only when there is no menu panel.
	/// </summary>
	private CanvasGroup menuCanvasGroup;
	private bool isFadingOut = false;
	private float fadeTimer = 0f;
	
	private void Start()
	{
		// 确保 MainMenu 阶段时间是正常流动的，否则按钮根本不会触发 onClick
		Time.timeScale = 1f;

		// 获取CanvasGroup（用于淡出动画）
		if (menuPanel != null)
		{
			menuCanvasGroup = menuPanel.GetComponent<CanvasGroup>();
			if (menuCanvasGroup == null)
			{
				menuCanvasGroup = menuPanel.AddComponent<CanvasGroup>();
			}
		}
		
		// 隐藏加载UI（如果有）
		if (loadingPanel != null)
		{
			loadingPanel.SetActive(false);
		}
		
		// 绑定按钮事件
		if (playButton != null)
		{
			playButton.onClick.AddListener(OnPlayClicked);
		}
		
		if (exitButton != null)
		{
			exitButton.onClick.AddListener(OnExitClicked);
		}
		
		// 检查LevelManager是否存在
		if (LevelManager.Instance == null)
		{
			Debug.LogWarning("[MainMenuUI] LevelManager.Instance 未找到，请确保场景中有LevelManager");
		}

		// 播放菜单BGM
		if (BGMManager.Instance != null)
		{
			BGMManager.Instance.PlayMenuBGM();
		}
	}
	
	private void OnEnable()
	{
		// 订阅场景加载进度事件
		if (LevelManager.Instance != null)
		{
			// Subscribing requires LevelManager.Instance to exist already; otherwise this menu
			// receives no progress updates.
			LevelManager.Instance.OnSceneLoadProgress += OnLoadProgress;
		}
	}
	
	private void OnDisable()
	{
		// 取消订阅
		if (LevelManager.Instance != null)
		{
			LevelManager.Instance.OnSceneLoadProgress -= OnLoadProgress;
		}
	}
	
	private void Update()
	{
		// 处理淡出动画
		if (isFadingOut && menuCanvasGroup != null)
		{
			// Scaled time works here because both Start and the load coroutine set timeScale to 1.
			// With fadeOutDuration 0.3, alpha is 0.5 after 0.15 s.
			fadeTimer += Time.deltaTime;
			float alpha = Mathf.Clamp01(fadeTimer / fadeOutDuration);
			menuCanvasGroup.alpha = 1f - alpha;
			
			if (alpha >= 1f)
			{
				isFadingOut = false;
				// The panel is deactivated only once it is fully transparent.
				menuPanel.SetActive(false);
			}
		}
	}
	
	private void OnDestroy()
	{
		// 清理按钮监听
		if (playButton != null)
		{
			playButton.onClick.RemoveListener(OnPlayClicked);
		}
		
		if (exitButton != null)
		{
			exitButton.onClick.RemoveListener(OnExitClicked);
		}
	}
	
	/// <summary>
	/// Play按钮点击事件
	/// </summary>
	private void OnPlayClicked()
	{
		Debug.Log("[MainMenuUI] Play按钮被点击");
		
		// 禁用按钮（防止重复点击）
		if (playButton != null) playButton.interactable = false;
		// Both buttons are locked before loading, so a second click cannot start another load.
		if (exitButton != null) exitButton.interactable = false;
		
		// 隐藏主菜单UI
		HideMenuUI();
		
		// 显示加载UI
		ShowLoadingUI();
		
		// 开始游戏
		if (LevelManager.Instance != null)
		{
			LevelManager.Instance.StartGame();
		}
		else
		{
			Debug.LogError("[MainMenuUI] LevelManager.Instance 未找到！无法开始游戏");
		}
	}
	
	/// <summary>
	/// Exit按钮点击事件
	/// </summary>
	private void OnExitClicked()
	{
		Debug.Log("[MainMenuUI] Exit按钮被点击");
		
		if (LevelManager.Instance != null)
		{
			LevelManager.Instance.QuitGame();
		}
		else
		{
			// Without a manager, the application quits directly, so Exit still works when the menu
			// runs on its own.
			Application.Quit();
		}
	}
	
	/// <summary>
	/// 隐藏主菜单UI（带淡出动画）
	/// </summary>
	private void HideMenuUI()
	{
		if (menuPanel != null)
		{
			// A zero duration skips the fade and hides the panel at once, which also avoids
			// dividing by zero in Update.
			if (menuCanvasGroup != null && fadeOutDuration > 0f)
			{
				isFadingOut = true;
				fadeTimer = 0f;
			}
			else
			{
				menuPanel.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// 显示加载UI
	/// </summary>
	private void ShowLoadingUI()
	{
		if (loadingPanel != null)
		{
			loadingPanel.SetActive(true);
		}
		
		// 重置进度条
		if (loadingProgressBar != null)
		{
			loadingProgressBar.value = 0f;
		}
		
		// 重置进度文本
		if (loadingProgressText != null)
		{
			loadingProgressText.text = "0%";
		}
	}
	
	/// <summary>
	/// 加载进度更新回调
	/// </summary>
	private void OnLoadProgress(float progress)
	{
		// 更新进度条
		if (loadingProgressBar != null)
		{
			loadingProgressBar.value = progress;
		}
		
		// 更新进度百分比文本
		if (loadingProgressText != null)
		{
			// LevelManager has already scaled progress to 0–1, so 0.5 shows as 50%.
			loadingProgressText.text = $"{Mathf.RoundToInt(progress * 100f)}%";
		}
	}
}
