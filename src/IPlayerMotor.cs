using UnityEngine;

/// <summary>
/// 面具运行时与可 Hack 装置所操作的玩家移动接口（由 FPSMotor 实现）
/// </summary>
public interface IPlayerMotor
{
    Transform Transform { get; }
    Camera Cam { get; }
    bool IsGrounded { get; }
    Vector3 Velocity { get; }
    /// <summary>水平面上的朝向（相机前方去掉 y）</summary>
    Vector3 PlanarForward { get; }
    /// <summary>本帧 WASD 在世界 XZ 平面的方向</summary>
    Vector3 PlanarInputDir { get; }
    void SetGravityMultiplier(float multiplier);
    void SetExtraAirJumps(int extra);
    void Dash(Vector3 worldDir, float speed, float duration);
}
