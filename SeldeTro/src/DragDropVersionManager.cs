/*
 * Abstract base that supplies a version object and decides whether a drop between a producer
 * object and a consumer object is allowed.
 */
namespace SeldeTro
{
    public abstract class DragDropVersionManager
    {
        public abstract object GetVersionObj();

        public abstract bool IsDropAllowedByApp(object producerObj, object consumerObj);
    }
}
