/*
 * One line of a dialogue: speaker, text, optional font and voice clip, and an event fired when the
 * line begins.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 对话行数据结构
/// </summary>
[System.Serializable]
public class DialogueLine
{
    public DialogueCharacter character;
    [TextArea(2, 5)]
    public string text;
    
    public Font font; // 优先使用，如果为空则使用 Manager 的默认字体
    public AudioClip voiceClip;
    
    public UnityEvent onLineStart;
}
