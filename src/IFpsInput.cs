using UnityEngine;

/// <summary>
/// FPSMotor 与 FPSLook 读取的输入源（由 FpsInputLegacy 实现）
/// </summary>
public interface IFpsInput
{
    Vector2 Move { get; }
    Vector2 Look { get; }
    /// <summary>仅在按下的那一帧为 true</summary>
    bool JumpPressed { get; }
    bool SprintHeld { get; }
}
