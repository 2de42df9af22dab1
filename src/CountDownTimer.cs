using System;

/// <summary>
/// A timer driven by UpdateCountDownTimer. LifeTimer counts up to Duration; onTick gets
/// (LifeTimer, Duration) each update, so Duration - LifeTimer is the time left. A repeating timer
/// fires OnFinish and starts again from 0; a one-shot timer fires once and then stays at its end.
/// </summary>
public class CountDownTimer
{
    public float LifeTimer;
    public float Duration;
    /// <summary>
    /// True for a repeating timer, which is kept after each finish.
    /// </summary>
    public bool IsContinued;
    public bool IsDestoryed;
    public event Action OnFinish;

    private Action<float, float> _OnTick;
    private bool _IsPaused;

    public CountDownTimer(bool isRepeat, float countDownTime, Action onFinish, Action<float, float> onTick = null, float lifeTime = 0)
    {
        IsContinued = isRepeat;
        Duration = countDownTime;
        OnFinish += onFinish;
        _OnTick = onTick;
        LifeTimer = lifeTime;
    }

    public void Pause()
    {
        _IsPaused = true;
    }

    public void Start()
    {
        _IsPaused = false;
    }

    public void ClearFinishEvents()
    {
        OnFinish = null;
    }

    public void UpdateCountDownTimer(float deltaTime)
    {
        if (IsDestoryed || _IsPaused)
        {
            return;
        }
        // A one-shot timer that has finished waits at its end until LifeTimer is set back.
        if (!IsContinued && LifeTimer >= Duration)
        {
            return;
        }

        LifeTimer += deltaTime;
        _OnTick?.Invoke(LifeTimer, Duration);
        if (LifeTimer >= Duration)
        {
            // Any overshoot is dropped, so one long frame fires once.
            if (IsContinued)
            {
                LifeTimer = 0;
            }
            OnFinish?.Invoke();
        }
    }
}
