/*
 * Shakes the main camera by adding random x/y jitter to its local position, shrinking linearly to
 * zero over the given duration, then restores the position cached in Awake. One instance is kept
 * as Instance. Either ShakeWithDecay overload starts the coroutine. The isShaking flag makes calls
 * during a running shake do nothing, so a shake is never restarted or stacked.
 */
using UnityEngine;
using System.Collections;

public class CameraShake : MonoBehaviour
{
    public static CameraShake Instance { get; private set; }

    public float ShakeDuration;         // 震动时间
    public float ShakeMagnitude;        // 震动幅度
    Transform cameraTransform;
    /// <summary>
    /// Captured once in Awake, and every shake ends by snapping back here, so a later change to the
    /// camera's local position is overwritten.
    /// </summary>
    Vector3 originalPosition;
    bool isShaking = false;

    void Awake()
    {
        // 实现单例模式
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        // 缓存摄像机的Transform和初始位置
        cameraTransform = Camera.main.transform;
        originalPosition = cameraTransform.localPosition;
    }

    /// <summary>
    /// 启动带有渐变效果的相机震动
    /// </summary>
    /// <param name="duration">震动持续时间</param>
    /// <param name="magnitude">初始震动强度</param>
    public void ShakeWithDecay(float duration, float magnitude)
    {
        if (!isShaking)
        {
            StartCoroutine(DoShakeWithDecay(duration, magnitude));
        }
    }

    public void ShakeWithDecay()
    {
        if (!isShaking)
        {
            StartCoroutine(DoShakeWithDecay(ShakeDuration, ShakeMagnitude));
        }
    }

    /// <summary>
    /// 计算并应用相机抖动效果，震动强度随时间衰减
    /// </summary>
    private IEnumerator DoShakeWithDecay(float duration, float magnitude)
    {
        isShaking = true;
        float elapsed = 0.0f;

        while (elapsed < duration)
        {
            // 随时间减少振幅（线性衰减）
            float decayFactor = 1.0f - (elapsed / duration);
            float x = Random.Range(-1f, 1f) * magnitude * decayFactor;
            float y = Random.Range(-1f, 1f) * magnitude * decayFactor;

            // 应用抖动偏移
            cameraTransform.localPosition = originalPosition + new Vector3(x, y, 0);

            elapsed += Time.deltaTime;
            yield return null;
        }

        // 恢复到初始位置
        cameraTransform.localPosition = originalPosition;
        isShaking = false;
    }
}
