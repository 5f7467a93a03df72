/*
 * Makes an object bob up and down, and optionally sway about its local Z axis, around the local
 * pose captured in Start.
 */
using UnityEngine;

public class Mask : MonoBehaviour
{
    [Header("悬浮动画")]
    [Tooltip("上下浮动幅度（米）")]
    public float floatAmplitude = 0.1f;

    [Tooltip("浮动速度（周期/秒）")]
    public float floatFrequency = 0.8f;

    [Tooltip("是否同时做轻微左右旋转")]
    public bool rotateWhileFloating = true;

    [Tooltip("旋转幅度（度）")]
    public float rotateAmplitude = 3f;

    private Vector3 basePosition;
    private Quaternion baseRotation;

    void Start()
    {
        // 记录初始位置和旋转，作为浮动的基准
        basePosition = transform.localPosition;
        baseRotation = transform.localRotation;
    }

    void Update()
    {
        // 计算当前时间对应的正弦值，范围通常在 -1 到 1
        float t = Time.time * floatFrequency * Mathf.PI * 2f;
        float offset = Mathf.Sin(t) * floatAmplitude;

        // 上下浮动
        transform.localPosition = basePosition + Vector3.up * offset;

        // 轻微来回旋转（可选）
        if (rotateWhileFloating)
        {
            float rot = Mathf.Sin(t * 0.7f) * rotateAmplitude;
            transform.localRotation = baseRotation * Quaternion.Euler(0f, 0f, rot);
        }
    }
}
