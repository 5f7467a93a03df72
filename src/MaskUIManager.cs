using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Mask UI display manager.
/// Shows a panel with:
///   - A themed frame (background decoration)
///   - A transparent icon overlay
///   - The mask name text
///
/// State machine: Hidden -> WaitingToShow -> FadingIn -> Displaying -> FadingOut -> Hidden
/// Supports smooth fade in/out with a customizable animation curve.
/// </summary>
public class MaskUIManager : MonoBehaviour
{
    [Header("Refs")]
    public MaskManager maskManager;

    [Header("UI Elements")]
    public CanvasGroup uiCanvasGroup;
    public Image frameImage;
    public Image iconImage;
    public Text maskNameText;

    [Header("Timing")]
    [Tooltip("按键后延迟多久显示UI")]
    public float showDelay = 1.0f;
    [Tooltip("UI显示持续时间")]
    public float displayDuration = 2.0f;
    [Tooltip("淡入淡出时长")]
    public float fadeDuration = 0.25f;
    public AnimationCurve fadeCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [Header("No Mask State")]
    public Color noMaskFrameColor = new Color(0.3f, 0.3f, 0.3f, 0.5f);

    private enum UIState
    {
        Hidden,
        WaitingToShow, // Input received, waiting for show delay
        FadingIn,      // Animating in
        Displaying,    // Fully visible, counting display time
        FadingOut      // Animating out
    }

    private UIState currentState = UIState.Hidden;
    private float stateTimer;
    private float fadeFrom, fadeTo;
    private int pendingMaskIndex = -1;
    private MaskAsset pendingMask;

    // === UNITY LIFECYCLE ===

    private void Awake()
    {
        // The manager is resolved here, before OnEnable subscribes. If none is found, no mask
        // events are ever received.
        if (!maskManager)
            maskManager = FindObjectOfType<MaskManager>();

        if (uiCanvasGroup)
            uiCanvasGroup.alpha = 0;

        currentState = UIState.Hidden;
    }

    private void OnEnable()
    {
        if (maskManager != null)
            maskManager.MaskChanged += OnMaskChanged;
    }

    private void OnDisable()
    {
        if (maskManager != null)
            maskManager.MaskChanged -= OnMaskChanged;
    }

    private void Update()
    {
        // The timer advances in every state, including Hidden. Each state entry resets it to 0, so
        // it always measures time spent in the current state.
        stateTimer += Time.deltaTime;

        switch (currentState)
        {
            case UIState.WaitingToShow:
                // Visuals are read from the pending fields only when the delay ends, so rapid
                // changes during the wait show just the last mask.
                if (stateTimer >= showDelay)
                {
                    ApplyMaskVisuals(pendingMaskIndex, pendingMask);
                    StartFadeIn();
                }
                break;

            case UIState.FadingIn:
                UpdateFade();
                if (stateTimer >= fadeDuration)
                {
                    // The last UpdateFade may stop short of 1, so alpha is snapped to the exact
                    // end value.
                    if (uiCanvasGroup) uiCanvasGroup.alpha = 1f;
                    currentState = UIState.Displaying;
                    stateTimer = 0;
                }
                break;

            case UIState.Displaying:
                if (stateTimer >= displayDuration)
                {
                    StartFadeOut();
                }
                break;

            case UIState.FadingOut:
                UpdateFade();
                if (stateTimer >= fadeDuration)
                {
                    if (uiCanvasGroup) uiCanvasGroup.alpha = 0;
                    currentState = UIState.Hidden;
                    stateTimer = 0;
                }
                break;
        }
    }

    // === EVENT HANDLERS ===

    private void OnMaskChanged(int idx, MaskAsset asset)
    {
        pendingMaskIndex = idx;
        pendingMask = asset;

        // The pending values are stored even for "no mask". If the panel is WaitingToShow, it
        // still appears after the delay with the no-mask look.
        if (idx < 0 || asset == null)
        {
            // No mask active — fade out if showing
            if (currentState == UIState.Displaying || currentState == UIState.FadingIn)
                StartFadeOut();
            return;
        }

        // A mask was selected — trigger the UI
        switch (currentState)
        {
            case UIState.Hidden:
                currentState = UIState.WaitingToShow;
                stateTimer = 0;
                break;

            case UIState.WaitingToShow:
                stateTimer = 0; // Reset delay
                break;

            // While visible, a new mask swaps content at once and restarts the display time at
            // full opacity instead of fading. StartFadeOut's state change is overwritten on the
            // next lines.
            case UIState.FadingIn:
            case UIState.Displaying:
                StartFadeOut();
                ApplyMaskVisuals(idx, asset);
                currentState = UIState.Displaying;
                stateTimer = 0;
                if (uiCanvasGroup) uiCanvasGroup.alpha = 1;
                break;

            // The running fade-out is abandoned and alpha stays where it is during the wait.
            // StartFadeIn later restarts from 0.
            case UIState.FadingOut:
                currentState = UIState.WaitingToShow;
                stateTimer = 0;
                break;
        }
    }

    // === FADE HELPERS ===

    private void StartFadeIn()
    {
        fadeFrom = 0;
        fadeTo = 1;
        currentState = UIState.FadingIn;
        stateTimer = 0;
    }

    private void StartFadeOut()
    {
        // Starting from the current alpha means an interrupted fade-in fades out without a jump.
        // If there is no CanvasGroup, 1 is assumed.
        fadeFrom = uiCanvasGroup ? uiCanvasGroup.alpha : 1;
        fadeTo = 0;
        currentState = UIState.FadingOut;
        stateTimer = 0;
    }

    private void UpdateFade()
    {
        if (!uiCanvasGroup) return;

        // t is the progress through the fade. For example, 0.1 s into a 0.25 s fade gives t = 0.4
        // before the curve is applied.
        float t = Mathf.Clamp01(stateTimer / fadeDuration);
        float curveT = fadeCurve.Evaluate(t);
        uiCanvasGroup.alpha = Mathf.Lerp(fadeFrom, fadeTo, curveT);
    }

    // === VISUAL SETUP ===

    private void ApplyMaskVisuals(int idx, MaskAsset asset)
    {
        if (idx < 0 || asset == null)
        {
            // "No mask" state
            if (frameImage)
            {
                frameImage.sprite = null;
                frameImage.color = noMaskFrameColor;
            }
            if (iconImage)
            {
                iconImage.sprite = null;
                // Zero alpha hides the image, which would otherwise draw as a plain white
                // rectangle with no sprite.
                iconImage.color = new Color(1, 1, 1, 0);
            }
            if (maskNameText)
                maskNameText.text = "";
            return;
        }

        // Active mask: configure background frame
        if (frameImage)
        {
            frameImage.sprite = asset.frameSprite;
            frameImage.color = asset.frameColor;
        }

        // Icon: transparent overlay with white tint
        // The icon png should have: transparent bg, white arrows (high contrast against any frame)
        if (iconImage)
        {
            iconImage.sprite = asset.icon;
            // White tint leaves the sprite's own colours and alpha unchanged.
            iconImage.color = Color.white; // Pure white, rely on the png's alpha channel
        }

        // Name text
        if (maskNameText)
        {
            maskNameText.text = asset.displayName;
            maskNameText.color = asset.textColor;
        }
    }
}
