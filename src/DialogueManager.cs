/*
 * A singleton that plays a DialogueData line by line and draws it with immediate-mode GUI.
 * StartDialogue stores the data, sets the index to 0, raises the start events and plays the first
 * line's event and voice. Update then turns a mouse click or the advance key into AdvanceLine, and
 * the skip key into EndDialogue. OnGUI reads the same shared state each frame to draw the
 * backdrop, the speaker-prefixed text and a key hint. EndDialogue clears that state before raising
 * the end events.
 */
using System;
using UnityEngine;

/// <summary>
/// 对话管理器 - 单例 MonoBehaviour
/// 可作为子物体放在玩家预制体上
/// 使用 OnGUI 渲染对话框（不依赖 UI Canvas）
/// </summary>
public class DialogueManager : MonoBehaviour
{
    public static DialogueManager Instance { get; private set; }

    // ==================== 事件 ====================

    /// <summary>一段对话开始</summary>
    public event Action OnDialogueStart;

    /// <summary>一段对话结束（所有行播放完毕或跳过）</summary>
    public event Action OnDialogueEnd;

    // ==================== 文字样式 ====================

    [Header("GUI Style")]
    public Font defaultFont;

    [Header("Settings")]
    /// <summary>推进按键</summary>
    public KeyCode advanceKey = KeyCode.Space;

    /// <summary>强制跳过按键</summary>
    public KeyCode skipKey = KeyCode.Escape;

    /// <summary>文字字号</summary>
    public int fontSize = 24;

    /// <summary>角色名字号</summary>
    public int nameFontSize = 26;

    /// <summary>对话框高度</summary>
    public float boxHeight = 120f;

    /// <summary>对话框底部边距</summary>
    public float boxMargin = 20f;

    /// <summary>文字内边距</summary>
    public float textPadding = 15f;

    // ==================== 音频 ====================

    [Header("Audio")]
    public AudioSource voiceSource;

    // ==================== 运行时状态 ====================

    private DialogueData currentDialogue;
    /// <summary>
    /// Set to -1 after a dialogue ends; OnGUI and PlayCurrentLine skip any index outside the line
    /// array.
    /// </summary>
    private int currentLineIndex;
    private bool isDialogueActive;
    private Action currentOnEnd;

    /// <summary>
    /// Styles are built lazily from OnGUI, where GUI.skin can be read.
    /// </summary>
    private GUIStyle boxStyle;
    private GUIStyle nameStyle;
    private GUIStyle textStyle;
    private Texture2D backgroundTexture;
    /// <summary>
    /// The font textStyle was last built with.
    /// </summary>
    private Font currentFont;

    /// <summary>当前是否有对话正在进行</summary>
    public bool IsDialogueActive => isDialogueActive;

    // ==================== 初始化 ====================

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        // 创建背景纹理
        backgroundTexture = new Texture2D(1, 1);
        // A single 75%-opaque black pixel that GUI.DrawTexture stretches into the box backdrop.
        backgroundTexture.SetPixel(0, 0, new Color(0f, 0f, 0f, 0.75f));
        backgroundTexture.Apply();

        // 自动创建语音源
        if (voiceSource == null)
        {
            // An AudioSource is added only if none was assigned, so voice clips always have a
            // source.
            voiceSource = gameObject.AddComponent<AudioSource>();
            voiceSource.playOnAwake = false;
        }
    }

    private void OnDestroy()
    {
        if (backgroundTexture != null)
            Destroy(backgroundTexture);
    }

    // ==================== 输入处理 ====================

    private void Update()
    {
        if (!isDialogueActive) return;

        // 左键或推进键 → 下一行
        if (Input.GetMouseButtonDown(0) || Input.GetKeyDown(advanceKey))
        {
            // Advancing wins when both inputs arrive in the same frame; the skip key is read only
            // otherwise.
            AdvanceLine();
        }
        else if (Input.GetKeyDown(skipKey))
        {
            EndDialogue();
        }
    }

    // ==================== OnGUI 渲染 ====================

    private void OnGUI()
    {
        if (!isDialogueActive || currentDialogue == null) return;
        if (currentLineIndex < 0 || currentLineIndex >= currentDialogue.lines.Length) return;

        InitStyles();

        DialogueLine line = currentDialogue.lines[currentLineIndex];

        // 使用行内字体或默认字体
        Font useFont = line.font != null ? line.font : defaultFont;
        // Switching font between lines drops textStyle, and InitStyles rebuilds it with the new
        // font before this frame draws.
        if (useFont != currentFont)
        {
            currentFont = useFont;
            textStyle = null;
            InitStyles();
        }

        // 背景框
        float boxWidth = Screen.width - boxMargin * 2;
        // On a 1920×1080 screen with the defaults, the box is 1880 wide, starting at x 20 and y
        // 940 (GUI y grows downward), so it sits 20 px above the bottom edge.
        float boxX = boxMargin;
        float boxY = Screen.height - boxHeight - boxMargin;

        GUI.DrawTexture(new Rect(boxX, boxY, boxWidth, boxHeight), backgroundTexture);

        // 文字区域
        float textX = boxX + textPadding;
        float textY = boxY + textPadding;
        float textWidth = boxWidth - textPadding * 2;

        // 角色名
        string nameLine = "";
        if (line.character != null)
        {
            // The speaker name is wrapped in rich-text colour and bold tags, which render because
            // textStyle has richText on; ToHtmlStringRGB drops the alpha of nameColor.
            nameLine = "<color=#" + ColorUtility.ToHtmlStringRGB(line.character.nameColor) +
                       "><b>" + line.character.characterName + "：</b></color>";
        }

        // 对话内容
        string displayText = nameLine + line.text;

        GUI.Label(new Rect(textX, textY, textWidth, boxHeight - textPadding * 2), displayText, textStyle);

        // 提示
        string hint = $"左键点击 继续  [{skipKey}] 跳过";
        // The hint is pinned 200 px left of the box's right edge and 25 px above its bottom;
        // GetHintStyle builds a new style on every GUI pass.
        GUI.Label(new Rect(boxX + boxWidth - 200, boxY + boxHeight - 25, 190, 20), hint, GetHintStyle());
    }

    private void InitStyles()
    {
        // Only missing styles are built, so setting textStyle to null is how a font change forces
        // a rebuild.
        if (textStyle == null)
        {
            textStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = fontSize,
                wordWrap = true,
                richText = true,
                alignment = TextAnchor.UpperLeft
            };
            textStyle.normal.textColor = Color.white;

            Font useFont = currentFont != null ? currentFont : defaultFont;
            if (useFont != null)
            {
                textStyle.font = useFont;
            }
        }

        if (boxStyle == null)
        {
            boxStyle = new GUIStyle(GUI.skin.box);
            boxStyle.normal.background = backgroundTexture;
        }
    }

    private GUIStyle GetHintStyle()
    {
        return new GUIStyle(GUI.skin.label)
        {
            fontSize = 14,
            alignment = TextAnchor.LowerRight,
            normal = { textColor = new Color(0.7f, 0.7f, 0.7f, 0.8f) }
        };
    }

    // ==================== 公共 API ====================

    /// <summary>
    /// 开始一段对话
    /// </summary>
    /// <param name="dialogue">对话数据</param>
    /// <param name="onStart">对话开始时回调（在第一行对话显示前触发）</param>
    /// <param name="onEnd">对话结束时回调</param>
    public void StartDialogue(DialogueData dialogue, Action onStart = null, Action onEnd = null)
    {
        // Invalid data returns before any state changes or events fire, so IsDialogueActive stays
        // false and callers can test it afterwards.
        if (dialogue == null || dialogue.lines == null || dialogue.lines.Length == 0)
        {
            Debug.LogWarning("DialogueManager: 无效的对话数据");
            return;
        }

        // A call during an active dialogue replaces it; the earlier onEnd is overwritten without
        // being called.
        currentDialogue = dialogue;
        currentLineIndex = 0;
        isDialogueActive = true;
        currentOnEnd = onEnd;

        OnDialogueStart?.Invoke();
        onStart?.Invoke();

        PlayCurrentLine();
    }

    /// <summary>
    /// 推进到下一行（由输入触发）
    /// </summary>
    private void AdvanceLine()
    {
        // With 3 lines, advancing from index 2 gives 3, which equals the length and ends the
        // dialogue.
        currentLineIndex++;

        if (currentLineIndex >= currentDialogue.lines.Length)
        {
            EndDialogue();
        }
        else
        {
            PlayCurrentLine();
        }
    }

    /// <summary>
    /// 播放当前行的语音和事件
    /// </summary>
    private void PlayCurrentLine()
    {
        if (currentLineIndex < 0 || currentLineIndex >= currentDialogue.lines.Length) return;

        DialogueLine line = currentDialogue.lines[currentLineIndex];

        // 触发行开始事件
        line.onLineStart?.Invoke();

        // 播放语音
        if (voiceSource != null && line.voiceClip != null)
        {
            // Reached only when the line has its own clip; a line without one leaves the previous
            // voice playing.
            voiceSource.Stop();
            voiceSource.clip = line.voiceClip;
            voiceSource.Play();
        }
    }

    /// <summary>
    /// 结束当前对话
    /// </summary>
    private void EndDialogue()
    {
        // onEnd is taken and cleared before the state is reset and callbacks run, so an onEnd that
        // starts a new dialogue keeps that dialogue's state and callback.
        Action onEnd = currentOnEnd;
        currentOnEnd = null;

        isDialogueActive = false;
        currentDialogue = null;
        currentLineIndex = -1;

        if (voiceSource != null)
            voiceSource.Stop();

        // OnDialogueEnd subscribers hear of the end before the caller's own onEnd.
        OnDialogueEnd?.Invoke();
        onEnd?.Invoke();
    }

    /// <summary>
    /// 强制跳过当前对话
    /// </summary>
    public void ForceEndDialogue()
    {
        if (isDialogueActive)
            EndDialogue();
    }

    /// <summary>
    /// 动态更改默认对话字体
    /// </summary>
    /// <param name="font">新字体</param>
    public void SetDefaultFont(Font font)
    {
        // currentFont changes as well, and OnGUI rebuilds textStyle on its next pass; a line with
        // its own font still takes precedence.
        defaultFont = font;
        currentFont = font;
        textStyle = null; // 下一帧重建样式
    }

    /// <summary>
    /// 获取当前默认对话字体
    /// </summary>
    public Font GetDefaultFont()
    {
        return defaultFont;
    }
}
