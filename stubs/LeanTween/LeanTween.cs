// Stand-in for LeanTween (tweening library): tweens move their value over time on the run loop, driven by a hidden runner object.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public enum LeanTweenType
{
    notUsed,
    linear,
    easeInQuart,
    easeInOutCubic,
    easeInOutSine,
    once,
    pingPong
}

public class LTDescr
{
    public float delay;
    public LeanTweenType tweenType = LeanTweenType.linear;
    public float time;
    public float passed;

    internal GameObject target;
    internal Action onComplete;
    internal Action onStart;
    internal Action<float> onRatio;
    internal LeanTweenType loopType = LeanTweenType.once;
    internal int loopCount;
    internal bool forward = true;
    internal bool started;
    internal bool removed;

    public LTDescr setEase(LeanTweenType easeType)
    {
        tweenType = easeType;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    public LTDescr setLoopPingPong()
    {
        return setLoopPingPong(-1);
    }

    public LTDescr setLoopPingPong(int loops)
    {
        loopType = LeanTweenType.pingPong;
        loopCount = loops == -1 ? -1 : loops * 2;
        return this;
    }

    internal float Ease(float t)
    {
        switch (tweenType)
        {
            case LeanTweenType.easeInQuart:
                return t * t * t * t;
            case LeanTweenType.easeInOutCubic:
                return t < 0.5f ? 4f * t * t * t : 1f - (float)Math.Pow(-2f * t + 2f, 3) / 2f;
            case LeanTweenType.easeInOutSine:
                return -((float)Math.Cos(Math.PI * t) - 1f) / 2f;
            default:
                return t;
        }
    }
}

public class LeanTween : MonoBehaviour
{
    private static LeanTween m_instance;
    private readonly List<LTDescr> m_tweens = new List<LTDescr>();

    private static LeanTween Instance
    {
        get
        {
            if (m_instance == null)
            {
                GameObject go = new GameObject("[LeanTween]");
                DontDestroyOnLoad(go);
                m_instance = go.AddComponent<LeanTween>();
            }
            return m_instance;
        }
    }

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
    {
        return Push(gameObject, time, () => r => callOnUpdate(from + (to - from) * r));
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        Transform trans = gameObject.transform;
        return Push(gameObject, time, () =>
        {
            Vector3 from = trans.position;
            return r => trans.position = from + (to - from) * r;
        });
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        Transform trans = gameObject.transform;
        return Push(gameObject, time, () =>
        {
            Vector3 from = trans.localPosition;
            return r => trans.localPosition = from + (to - from) * r;
        });
    }

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
    {
        Transform trans = gameObject.transform;
        return Push(gameObject, time, () =>
        {
            float from = trans.localPosition.x;
            return r =>
            {
                Vector3 p = trans.localPosition;
                p.x = from + (to - from) * r;
                trans.localPosition = p;
            };
        });
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        Transform trans = gameObject.transform;
        return Push(gameObject, time, () =>
        {
            float from = trans.localPosition.y;
            return r =>
            {
                Vector3 p = trans.localPosition;
                p.y = from + (to - from) * r;
                trans.localPosition = p;
            };
        });
    }

    public static LTDescr moveX(RectTransform rectTrans, float to, float time)
    {
        return Push(rectTrans.gameObject, time, () =>
        {
            float from = rectTrans.anchoredPosition.x;
            return r =>
            {
                Vector2 p = rectTrans.anchoredPosition;
                p.x = from + (to - from) * r;
                rectTrans.anchoredPosition = p;
            };
        });
    }

    public static LTDescr moveY(RectTransform rectTrans, float to, float time)
    {
        return Push(rectTrans.gameObject, time, () =>
        {
            float from = rectTrans.anchoredPosition.y;
            return r =>
            {
                Vector2 p = rectTrans.anchoredPosition;
                p.y = from + (to - from) * r;
                rectTrans.anchoredPosition = p;
            };
        });
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        Transform trans = gameObject.transform;
        return Push(gameObject, time, () =>
        {
            Vector3 from = trans.localScale;
            return r => trans.localScale = from + (to - from) * r;
        });
    }

    public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time)
    {
        return scale(rectTrans.gameObject, to, time);
    }

    public static LTDescr alpha(GameObject gameObject, float to, float time)
    {
        return Push(gameObject, time, () =>
        {
            SpriteRenderer sprite = gameObject.GetComponent<SpriteRenderer>();
            if (sprite != null)
            {
                float fromSprite = sprite.color.a;
                return r => sprite.color = WithAlpha(sprite.color, fromSprite + (to - fromSprite) * r);
            }
            Graphic graphic = gameObject.GetComponent<Graphic>();
            if (graphic != null)
            {
                float fromGraphic = graphic.color.a;
                return r => graphic.color = WithAlpha(graphic.color, fromGraphic + (to - fromGraphic) * r);
            }
            Renderer renderer = gameObject.GetComponent<Renderer>();
            if (renderer != null)
            {
                float fromRenderer = renderer.material.color.a;
                return r => renderer.material.color = WithAlpha(renderer.material.color, fromRenderer + (to - fromRenderer) * r);
            }
            return r => { };
        });
    }

    /// <summary>
    /// UI alpha: the Graphic on the rect (or 1 when it has none) tweened to the target, applied to
    /// every Graphic of the rect and its children.
    /// </summary>
    public static LTDescr alpha(RectTransform rectTrans, float to, float time)
    {
        return Push(rectTrans.gameObject, time, () =>
        {
            Graphic own = rectTrans.GetComponent<Graphic>();
            float from = own != null ? own.color.a : 1f;
            return r =>
            {
                float a = from + (to - from) * r;
                foreach (Graphic graphic in rectTrans.GetComponentsInChildren<Graphic>(true))
                {
                    graphic.color = WithAlpha(graphic.color, a);
                }
            };
        });
    }

    public static LTDescr color(RectTransform rectTrans, Color to, float time)
    {
        return Push(rectTrans.gameObject, time, () =>
        {
            Graphic own = rectTrans.GetComponent<Graphic>();
            Color from = own != null ? own.color : Color.white;
            return r =>
            {
                Color c = new Color(from.r + (to.r - from.r) * r, from.g + (to.g - from.g) * r, from.b + (to.b - from.b) * r, from.a + (to.a - from.a) * r);
                foreach (Graphic graphic in rectTrans.GetComponentsInChildren<Graphic>(true))
                {
                    graphic.color = c;
                }
            };
        });
    }

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        return Push(canvasGroup.gameObject, time, () =>
        {
            float from = canvasGroup.alpha;
            return r => canvasGroup.alpha = from + (to - from) * r;
        });
    }

    public static void cancel(GameObject gameObject)
    {
        cancel(gameObject, false);
    }

    public static void cancel(GameObject gameObject, bool callOnComplete)
    {
        if (m_instance == null || (object)gameObject == null)
        {
            return;
        }
        foreach (LTDescr tween in m_instance.m_tweens.ToArray())
        {
            if (!tween.removed && (object)tween.target == (object)gameObject)
            {
                tween.removed = true;
                if (callOnComplete && tween.onComplete != null)
                {
                    tween.onComplete();
                }
            }
        }
    }

    private static Color WithAlpha(Color c, float a)
    {
        c.a = a;
        return c;
    }

    private static LTDescr Push(GameObject gameObject, float time, Func<Action<float>> init)
    {
        LTDescr tween = new LTDescr();
        tween.target = gameObject;
        tween.time = time;
        tween.onStart = () => tween.onRatio = init();
        Instance.m_tweens.Add(tween);
        return tween;
    }

    private void Update()
    {
        if (m_instance != this)
        {
            return;
        }
        float dt = Time.deltaTime;
        int count = m_tweens.Count;
        for (int i = 0; i < count; ++i)
        {
            LTDescr tween = m_tweens[i];
            if (tween.removed)
            {
                continue;
            }
            if (tween.target == null)
            {
                tween.removed = true;
                continue;
            }
            if (tween.delay > 0f)
            {
                tween.delay -= dt;
                if (tween.delay > 0f)
                {
                    continue;
                }
            }
            // A failing tween is only dropped and logged, and the other tweens still run this
            // frame. LeanTween catches nothing here.
            try
            {
                if (!tween.started)
                {
                    tween.started = true;
                    tween.onStart();
                }
                tween.passed += dt;
                bool finished = tween.passed >= tween.time;
                float t = tween.time > 0f ? Mathf.Clamp01(tween.passed / tween.time) : 1f;
                tween.onRatio(tween.Ease(tween.forward ? t : 1f - t));
                if (!finished)
                {
                    continue;
                }
                if (tween.loopType != LeanTweenType.pingPong || tween.loopCount == 1)
                {
                    tween.removed = true;
                    if (tween.onComplete != null)
                    {
                        tween.onComplete();
                    }
                }
                else
                {
                    if (tween.loopCount > 1)
                    {
                        tween.loopCount--;
                    }
                    tween.forward = !tween.forward;
                    tween.passed = 0f;
                }
            }
            catch (Exception e)
            {
                tween.removed = true;
                Debug.LogException(e);
            }
        }
        m_tweens.RemoveAll(t => t.removed);
    }
}
