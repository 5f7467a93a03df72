using UnityEngine;

/// <summary>
/// 对话数据定义（ScriptableObject）
/// 在 Project 面板右键 → Create → Dialogue → DialogueData 创建
/// </summary>
[CreateAssetMenu(menuName = "Dialogue/DialogueData")]
public class DialogueData : ScriptableObject
{
    /// <summary>
    /// Null or empty is rejected by DialogueManager.StartDialogue with a warning.
    /// </summary>
    public DialogueLine[] lines;
}
