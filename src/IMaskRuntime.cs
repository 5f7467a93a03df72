/// <summary>
/// 单个面具槽位的运行时状态，由 MaskAsset.CreateRuntime 创建，MaskManager 驱动
/// </summary>
public interface IMaskRuntime
{
    void OnEquip(IPlayerMotor motor);
    void OnUnequip(IPlayerMotor motor);
    /// <summary>戴着该面具时每帧调用</summary>
    void Tick(IPlayerMotor motor, float dt);
    void OnAbilityPressed(IPlayerMotor motor);
    void OnAbilityReleased(IPlayerMotor motor);
}
