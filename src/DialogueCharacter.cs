/*
 * Asset holding a speaker's display name and the colour its name is drawn in.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Dialogue/Character")]
public class DialogueCharacter : ScriptableObject
{
    public string characterName = "角色";
    public Color nameColor = Color.white;
}
