// Stand-in for Unity's engine (UnityEngine): pointer event data and the pointer/drag/drop handler interfaces.
namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        // The object being dragged, if any (the start program sets it for a drop).
        public GameObject pointerDrag { get; set; }
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IEndDragHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public interface IDropHandler
    {
        void OnDrop(PointerEventData eventData);
    }
}
