/*
 * Abstract ScriptableObject that holds a mask's identity, UI art, colors and switch sounds. Each
 * subclass supplies CreateRuntime, which builds the separate object that carries the mask's
 * behavior.
 */
using UnityEngine;

// ===== 面具基类（ScriptableObject）=====
// 每个面具你只要复制一份 asset 改参数即可：
public abstract class MaskAsset : ScriptableObject
{
    public string maskId;

    [Tooltip("面具显示名称（左下角文字）")]
    public string displayName;

    public Sprite icon;

    [Header("UI")]
    [Tooltip("四个面具对应四张不同的边框图")]
    public Sprite frameSprite;                 // 每个面具不同的边框图

    public Color frameColor = Color.white;     // 可选：右下角小点颜色
    public Color textColor = Color.white;

    [Header("Audio")]
    public AudioClip[] switchClips;            // 切换该面具时播放哪些声音（可随机选一个）

    public abstract IMaskRuntime CreateRuntime();
}
