/*
 * Plays one background clip at a time on a single AudioSource that survives scene loads. It uses a
 * singleton, so only the first instance lives. PlayMenuBGM and PlayGameBGM pass a clip to
 * PlayBGMWithLoopFade, which starts it at volume zero and launches LoopWithFadeCoroutine. Each
 * frame the coroutine sets the volume: it fades in at the start, holds full volume in the middle
 * and fades out before the end. It also restarts the clip when the clip runs out. Stop and any new
 * Play call cancel the running coroutine, and SetVolume applies the same volume curve at once.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// BGM 管理器 - 全局背景音乐播放
/// - 自动循环播放
/// - 循环时淡出/淡入，避免突兀
/// - 主菜单使用专属 BGM，游玩时播放游戏内 BGM
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class BGMManager : MonoBehaviour
{
    public static BGMManager Instance { get; private set; }

    [Header("主菜单 BGM")]
    [Tooltip("主菜单场景使用的 BGM")]
    public AudioClip menuBgmClip;

    [Header("游戏内 BGM")]
    [Tooltip("关卡内使用的 BGM")]
    public AudioClip gameBgmClip;

    [Header("音量与淡入淡出")]
    [Range(0f, 1f)]
    public float volume = 0.6f;
    [Tooltip("循环时淡出时长（秒）")]
    public float loopFadeOutDuration = 1.5f;
    [Tooltip("循环时淡入时长（秒）")]
    public float loopFadeInDuration = 1.5f;

    private AudioSource _audioSource;
    private Coroutine _loopFadeCoroutine;
    /// <summary>
    /// Peak volume that the fades ramp toward and away from; Awake, PlayBGMWithLoopFade and
    /// SetVolume keep it equal to volume.
    /// </summary>
    private float _targetVolume;
    private bool _isMenuBgm;

    private void Awake()
    {
        // A second manager, such as one in a reloaded scene, destroys its own GameObject so the
        // persistent first one keeps playing.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        _audioSource = GetComponent<AudioSource>();
        if (_audioSource == null)
            _audioSource = gameObject.AddComponent<AudioSource>();

        _audioSource.playOnAwake = false;
        // The built-in loop stays off because the coroutine restarts the clip itself, which lets
        // it drop the volume to zero at the seam.
        _audioSource.loop = false;
        _audioSource.spatialBlend = 0f;
        // Starts silent; the coroutine's fade-in branch raises the volume.
        _audioSource.volume = 0f;
        _targetVolume = volume;
    }

    private void OnDestroy()
    {
        if (_loopFadeCoroutine != null)
            StopCoroutine(_loopFadeCoroutine);
        if (Instance == this)
            Instance = null;
    }

    /// <summary>
    /// 播放主菜单 BGM（主菜单场景调用）
    /// </summary>
    public void PlayMenuBGM()
    {
        if (menuBgmClip == null) return;
        PlayBGMWithLoopFade(menuBgmClip, true);
    }

    /// <summary>
    /// 播放游戏内 BGM（关卡场景调用）
    /// </summary>
    public void PlayGameBGM()
    {
        if (gameBgmClip == null) return;
        PlayBGMWithLoopFade(gameBgmClip, false);
    }

    /// <summary>
    /// 播放 BGM 并启用循环时的淡入淡出
    /// </summary>
    private void PlayBGMWithLoopFade(AudioClip clip, bool isMenu)
    {
        if (clip == null) return;

        // Only one coroutine may write the volume, so the previous one is stopped before the new
        // clip starts.
        if (_loopFadeCoroutine != null)
        {
            StopCoroutine(_loopFadeCoroutine);
            _loopFadeCoroutine = null;
        }

        _isMenuBgm = isMenu;
        _targetVolume = volume;

        _audioSource.clip = clip;
        _audioSource.volume = 0f;
        _audioSource.Play();

        _loopFadeCoroutine = StartCoroutine(LoopWithFadeCoroutine());
    }

    /// <summary>
    /// 持续检测播放进度，在循环点附近淡出再淡入，实现无缝过渡
    /// </summary>
    private IEnumerator LoopWithFadeCoroutine()
    {
        // The clip is captured so the loop exits once another clip is assigned or Stop clears it.
        AudioClip clip = _audioSource.clip;
        if (clip == null) yield break;

        // Take a 60 s clip with 1.5 s fades: fade-out starts at 58.5, and at t = 59.25 with a
        // target of 0.6 the volume is 0.3. For a clip shorter than the fade-out, fadeOutStart
        // clamps to 0, so the fade-out branch applies for the whole clip.
        float len = clip.length;
        float fadeOutStart = Mathf.Max(0f, len - loopFadeOutDuration);
        float fadeInDur = Mathf.Min(loopFadeInDuration, len * 0.5f);

        // 当前曲目播放期间
        while (_audioSource != null && _audioSource.clip == clip)
        {
            float t = _audioSource.time;

            // 淡出阶段：接近曲目结尾
            if (t >= fadeOutStart)
            {
                float fadeT = (t - fadeOutStart) / loopFadeOutDuration;
                _audioSource.volume = Mathf.Lerp(_targetVolume, 0f, Mathf.Clamp01(fadeT));
            }
            // 淡入阶段：开头的一段
            else if (t < fadeInDur)
            {
                float fadeT = fadeInDur > 0 ? t / fadeInDur : 1f;
                _audioSource.volume = Mathf.Lerp(0f, _targetVolume, fadeT);
            }
            // 中间段落：音量拉满
            else
            {
                _audioSource.volume = _targetVolume;
            }

            // 接近循环边界时停止并从头播放；曲目在一帧内播完（卡顿、低帧率）而停下时同样从头播放
            if (t >= len - 0.05f || !_audioSource.isPlaying)
            {
                // Time and volume are reset before Play so the next frame enters the fade-in
                // branch from zero.
                _audioSource.Stop();
                _audioSource.time = 0f;
                _audioSource.volume = 0f;
                _audioSource.Play();
            }

            yield return null;
        }

        _loopFadeCoroutine = null;
    }

    /// <summary>
    /// 停止 BGM
    /// </summary>
    public void Stop()
    {
        if (_loopFadeCoroutine != null)
        {
            StopCoroutine(_loopFadeCoroutine);
            _loopFadeCoroutine = null;
        }
        _audioSource.Stop();
        _audioSource.clip = null;
    }

    /// <summary>
    /// 设置 BGM 音量
    /// </summary>
    public void SetVolume(float vol)
    {
        // Out-of-range input is clamped, so SetVolume(1.4) stores 1.
        volume = Mathf.Clamp01(vol);
        _targetVolume = volume;

        // 若当前正在播放，根据淡入淡出阶段更新音量
        if (_audioSource != null && _audioSource.isPlaying)
        {
            // Repeats the coroutine's volume curve so the change is heard at once, even mid-fade;
            // the two copies must stay in step.
            float t = _audioSource.time;
            float len = _audioSource.clip != null ? _audioSource.clip.length : 0f;
            float fadeOutStart = Mathf.Max(0f, len - loopFadeOutDuration);
            float fadeInDur = Mathf.Min(loopFadeInDuration, len * 0.5f);

            if (t >= fadeOutStart)
            {
                float fadeT = (t - fadeOutStart) / loopFadeOutDuration;
                _audioSource.volume = Mathf.Lerp(_targetVolume, 0f, Mathf.Clamp01(fadeT));
            }
            else if (t < fadeInDur)
            {
                float fadeT = fadeInDur > 0 ? t / fadeInDur : 1f;
                _audioSource.volume = Mathf.Lerp(0f, _targetVolume, fadeT);
            }
            else
            {
                _audioSource.volume = _targetVolume;
            }
        }
    }
}
