// Stand-in for Unity's UnityEngine.EventSystems: the event system and the pointer event data.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (current == null)
            {
                current = this;
            }
        }

        /// <summary>
        /// Disabling the current system leaves current null here even when another system is still
        /// enabled; Unity falls back to the next enabled one.
        /// </summary>
        protected override void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
            base.OnDisable();
        }
    }

    public class BaseEventData
    {
        protected readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 delta { get; set; }
    }
}
