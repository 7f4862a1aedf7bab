// Stand-in for NGUI's tweens (UITweener, TweenPosition, TweenColor) and the AnimationOrTween namespace.
using System;
using UnityEngine;

namespace AnimationOrTween
{
    public enum Direction
    {
        Reverse = -1,
        Forward = 1
    }
}

public abstract class UITweener : MonoBehaviour
{
    public enum Style
    {
        Once,
        Loop,
        PingPong
    }

    public Style style = Style.Once;
    public float duration = 1f;
    public GameObject eventReceiver;
    public string callWhenFinished;

    [NonSerialized] float factor;
    [NonSerialized] float sign = 1f;

    public float tweenFactor
    {
        get { return factor; }
        set { factor = Mathf.Clamp01(value); }
    }

    public AnimationOrTween.Direction direction
    {
        get { return sign < 0f ? AnimationOrTween.Direction.Reverse : AnimationOrTween.Direction.Forward; }
    }

    // Plays in the other direction (forward when fully retracted).
    public void Toggle()
    {
        sign = factor > 0f ? -sign : 1f;
        enabled = true;
    }

    public void Play(bool forward)
    {
        sign = forward ? 1f : -1f;
        enabled = true;
    }

    // Applies the tween at factor (0..1) without changing its own.
    public void Sample(float factor, bool isFinished)
    {
        // The isFinished argument is ignored and no animation curve is applied: the factor reaches
        // OnUpdate unchanged, while NGUI's Sample clamps it and runs it through the tween's
        // animationCurve first.
        OnUpdate(factor);
    }

    void Update()
    {
        factor += sign * Time.unscaledDeltaTime / duration;     // NGUI's tweens run in real time
        if (style == Style.Loop)
        {
            if (factor > 1f)
                factor -= Mathf.Floor(factor);
        }
        else if (style == Style.PingPong)
        {
            if (factor > 1f)
            {
                factor = 1f - (factor - Mathf.Floor(factor));
                sign = -sign;
            }
            else if (factor < 0f)
            {
                factor = -factor - Mathf.Floor(-factor);
                sign = -sign;
            }
        }
        else if (factor > 1f || factor < 0f)
        {
            factor = Mathf.Clamp01(factor);
            OnUpdate(factor);
            if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
                eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
            if ((factor == 1f && sign > 0f) || (factor == 0f && sign < 0f))
                enabled = false;
            return;
        }
        OnUpdate(factor);
    }

    protected abstract void OnUpdate(float factor);
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor)
    {
        transform.localPosition = Vector3.Lerp(from, to, factor);
    }
}

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    // The colour of the first widget on this object or below it.
    public Color color
    {
        get
        {
            UIWidget widget = GetComponentInChildren<UIWidget>();
            return widget != null ? widget.color : Color.black;
        }
        set
        {
            UIWidget widget = GetComponentInChildren<UIWidget>();
            if (widget != null)
                widget.color = value;
        }
    }

    protected override void OnUpdate(float factor)
    {
        color = Color.Lerp(from, to, factor);
    }
}
