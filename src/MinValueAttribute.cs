using UnityEngine;

/// <summary>
/// Inspector 属性：字段的最小值（如 Wind.m_Speed）
/// </summary>
public class MinValueAttribute : PropertyAttribute
{
    public readonly float min;

    public MinValueAttribute(float min)
    {
        this.min = min;
    }
}
