// Stand-in for Unity's UnityEngine.UI.ScrollRect: content, movement type and the normalized scroll position; no layout.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Content never moves: the position is only stored, and onValueChanged fires at once in the
    /// setter, where Unity fires it from LateUpdate after moving content.
    /// </summary>
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public MovementType movementType
        {
            get { return m_MovementType; }
            set { m_MovementType = value; }
        }

        public ScrollRectEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public Vector2 normalizedPosition
        {
            get { return m_NormalizedPosition; }
            set
            {
                // Setting both axes can fire onValueChanged twice, once per axis.
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_NormalizedPosition.x; }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return m_NormalizedPosition.y; }
            set { SetNormalizedPosition(value, 1); }
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            if (m_MovementType != MovementType.Unrestricted)
            {
                value = Mathf.Clamp01(value);
            }
            Vector2 position = m_NormalizedPosition;
            if (axis == 0)
            {
                position.x = value;
            }
            else
            {
                position.y = value;
            }
            if (position == m_NormalizedPosition)
            {
                return;
            }
            m_NormalizedPosition = position;
            m_OnValueChanged.Invoke(m_NormalizedPosition);
        }
    }
}
