/*
 * Plays a per-boost sound and shows a coloured hint for a limited time whenever OnHackSuccess is
 * called. Awake keeps a single Instance and prepares one shared AudioSource. OnHackSuccess starts
 * the sound and stores the hint text, boost type and countdown. Update runs the countdown down and
 * clears the hint. OnGUI draws the stored hint only when no bound Text is showing it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 黑客反馈管理器：入侵成功时播放音效 + 文字提示，按强化类型区分。
/// - HackableBoost.BoostType: DashBoost / JumpBoost / GravityBoost
/// 使用方式：入侵成功时调用 OnHackSuccess(boostType)
/// </summary>
public class HackFeedbackManager : MonoBehaviour
{
    public static HackFeedbackManager Instance { get; private set; }

    [Header("音效（按强化类型）")]
    public AudioClip dashBoostSound;
    public AudioClip jumpBoostSound;
    public AudioClip gravityBoostSound;

    [Range(0f, 1f)] public float soundVolume = 1f;

    [Header("UI 提示")]
    [Tooltip("可选：绑定后使用此 Text 显示；不绑则用 OnGUI 绘制（居中、可调颜色）")]
    public Text buffHintText;
    [Tooltip("提示显示时长（秒）")]
    public float hintDuration = 2.5f;
    [Tooltip("OnGUI 模式下的文字大小")]
    public int onGuiFontSize = 80;
    [Tooltip("冲刺强化提示文字颜色")]
    public Color dashBoostColor = new Color(0.2f, 0.8f, 1f);
    [Tooltip("跳跃强化提示文字颜色")]
    public Color jumpBoostColor = new Color(0.2f, 1f, 0.4f);
    [Tooltip("重力强化提示文字颜色")]
    public Color gravityBoostColor = new Color(0.8f, 0.4f, 1f);

    AudioSource _audioSource;
    string _currentHint;
    HackableBoost.BoostType _currentBoostType;
    float _hintTimer;

    void Awake()
    {
        // A second copy destroys its whole GameObject, not just this component, and returns early,
        // so the first registered instance stays in Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;

        // Reuses an AudioSource already on the object or adds one. Turning off playOnAwake means
        // sound only plays through PlayOneShot.
        _audioSource = GetComponent<AudioSource>();
        if (_audioSource == null)
            _audioSource = gameObject.AddComponent<AudioSource>();
        _audioSource.playOnAwake = false;
    }

    void OnDestroy()
    {
        // Clears Instance only when this object is the registered one, so destroying a duplicate
        // leaves the live instance in place.
        if (Instance == this)
            Instance = null;
    }

    /// <summary>
    /// 入侵成功时调用。
    /// 播放对应强化的音效 + 显示 UI 文字。
    /// </summary>
    public void OnHackSuccess(HackableBoost.BoostType boostType)
    {
        PlaySoundForBoost(boostType);
        ShowBuffHint(boostType);
    }

    void PlaySoundForBoost(HackableBoost.BoostType boostType)
    {
        AudioClip clip = null;
        switch (boostType)
        {
            case HackableBoost.BoostType.DashBoost:  clip = dashBoostSound; break;
            case HackableBoost.BoostType.JumpBoost:  clip = jumpBoostSound; break;
            case HackableBoost.BoostType.GravityBoost: clip = gravityBoostSound; break;
        }
        // A boost type with no clip assigned stays silent. PlayOneShot lets quick successive
        // successes overlap instead of cutting each other off.
        if (clip != null && _audioSource != null)
            _audioSource.PlayOneShot(clip, soundVolume);
    }

    void ShowBuffHint(HackableBoost.BoostType boostType)
    {
        string msg = GetHintMessage(boostType);
        _currentHint = msg;
        _currentBoostType = boostType;
        // Each new success restarts the full duration and replaces any hint that is still visible.
        _hintTimer = hintDuration;

        if (buffHintText != null)
        {
            buffHintText.text = msg;
            buffHintText.color = GetColorForBoost(boostType);
            buffHintText.gameObject.SetActive(true);
        }
    }

    Color GetColorForBoost(HackableBoost.BoostType boostType)
    {
        switch (boostType)
        {
            case HackableBoost.BoostType.DashBoost:  return dashBoostColor;
            case HackableBoost.BoostType.JumpBoost:  return jumpBoostColor;
            case HackableBoost.BoostType.GravityBoost: return gravityBoostColor;
            default: return Color.white;
        }
    }

    static string GetHintMessage(HackableBoost.BoostType boostType)
    {
        switch (boostType)
        {
            case HackableBoost.BoostType.DashBoost:    return "已获得：冲刺强化";
            case HackableBoost.BoostType.JumpBoost:    return "已获得：跳跃强化";
            case HackableBoost.BoostType.GravityBoost: return "已获得：重力强化";
            default: return "已获得强化";
        }
    }

    void Update()
    {
        if (_hintTimer > 0f)
        {
            // At 60 fps, 2.5 seconds lasts about 150 frames. Once the timer crosses zero, the hint
            // is nulled, which also stops OnGUI from drawing it.
            _hintTimer -= Time.deltaTime;
            if (_hintTimer <= 0f)
            {
                _currentHint = null;
                if (buffHintText != null)
                    buffHintText.gameObject.SetActive(false);
            }
        }
    }

    void OnGUI()
    {
        if (string.IsNullOrEmpty(_currentHint))
            return;
        // An active bound Text already shows the hint, so OnGUI skips drawing. If the Text is
        // bound but inactive in the hierarchy, OnGUI draws the hint instead.
        if (buffHintText != null && buffHintText.gameObject.activeInHierarchy)
            return;

        const float boxWidth = 600f;
        const float boxHeight = 100f;
        // On a 1920×1080 screen, x is (1920−600)/2 = 660 and y is 810−50 = 760, which centres the
        // box at three quarters of the screen height.
        float x = (Screen.width - boxWidth) * 0.5f;
        float y = Screen.height * 0.75f - boxHeight * 0.5f;
        var style = new GUIStyle(GUI.skin.label)
        {
            fontSize = onGuiFontSize,
            alignment = TextAnchor.MiddleCenter,
            fontStyle = FontStyle.Bold
        };
        // Uses the stored boost type, so the OnGUI text gets the same colour that the bound Text
        // would get.
        style.normal.textColor = GetColorForBoost(_currentBoostType);
        GUI.Label(new Rect(x, y, boxWidth, boxHeight), _currentHint, style);
    }
}
