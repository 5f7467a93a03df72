/// <summary>
/// 可被 Hack 面具入侵的装置（如 HackableBoost）
/// </summary>
public interface IHackable
{
    bool CanHack(IPlayerMotor motor);
    void Hack(IPlayerMotor motor);
}
