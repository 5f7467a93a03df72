/*
 * The first instance claims Instance and survives scene loads, and later copies destroy
 * themselves. FadeOut and FadeIn both go through FadeTo, which runs one coroutine at a time,
 * moving the CanvasGroup alpha toward 1 or 0.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 全屏黑幕淡入淡出（单例，跨场景持久化）
/// - FadeOut：黑幕从当前透明度渐变到全黑
/// - FadeIn：从当前透明度渐变回全透明
/// 使用不受 timeScale 影响的时间，暂停（通关）时也能淡入淡出
/// </summary>
public class ScreenFader : MonoBehaviour
{
    public static ScreenFader Instance { get; private set; }

    [Header("引用")]
    [Tooltip("全屏黑色遮罩上的 CanvasGroup；为空则在子物体中查找")]
    public CanvasGroup canvasGroup;

    [Header("时长（秒）")]
    [Tooltip("变黑所需时间")]
    public float fadeOutDuration = 0.5f;
    [Tooltip("全黑保持时间（重生时使用）")]
    public float holdDuration = 0.2f;
    [Tooltip("恢复画面所需时间")]
    public float fadeInDuration = 0.5f;

    private Coroutine _fadeCoroutine;

    private void Awake()
    {
        // A second fader, such as the one BuildMainMenu creates when the menu loads again,
        // destroys its whole object and keeps the existing Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        if (canvasGroup == null)
            canvasGroup = GetComponentInChildren<CanvasGroup>();
    }

    private void OnDestroy()
    {
        // Only the current instance clears Instance, so destroying a duplicate leaves it set.
        if (Instance == this)
            Instance = null;
    }

    /// <summary>
    /// 渐变到全黑
    /// </summary>
    public void FadeOut()
    {
        FadeTo(1f, fadeOutDuration);
    }

    /// <summary>
    /// 渐变回透明
    /// </summary>
    public void FadeIn()
    {
        FadeTo(0f, fadeInDuration);
    }

    private void FadeTo(float target, float duration)
    {
        // Without a group, fades are silently ignored.
        if (canvasGroup == null) return;

        // 新的渐变取代正在进行的渐变，从当前透明度继续
        if (_fadeCoroutine != null)
            StopCoroutine(_fadeCoroutine);
        _fadeCoroutine = StartCoroutine(FadeCoroutine(target, duration));
    }

    private IEnumerator FadeCoroutine(float target, float duration)
    {
        float from = canvasGroup.alpha;
        float elapsed = 0f;

        // From 0.4 to 1 over 0.5 s gives alpha 0.7 at 0.25 s. A duration of 0 skips the loop and
        // sets the target at once. Alpha is set before the yield, so the first frame shows the
        // starting value.
        while (elapsed < duration)
        {
            canvasGroup.alpha = Mathf.Lerp(from, target, elapsed / duration);
            yield return null;
            elapsed += Time.unscaledDeltaTime;
        }

        canvasGroup.alpha = target;
        _fadeCoroutine = null;
    }
}
