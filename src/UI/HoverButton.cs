using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// OnHover fires true when the pointer goes down, and false when it goes up or leaves while held.
    /// </summary>
    public class HoverButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        private readonly UnityEvent<bool> onHover = new UnityEvent<bool>();
        private bool isDown;

        public UnityEvent<bool> OnHover
        {
            get { return onHover; }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            isDown = true;
            onHover.Invoke(true);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            Release();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Release();
        }

        private void Release()
        {
            if (isDown)
            {
                isDown = false;
                onHover.Invoke(false);
            }
        }
    }
}
