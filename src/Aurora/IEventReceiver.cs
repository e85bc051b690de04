/*
 * Generic receiver whose Triggered method takes event data of type T, restricted to IEventData.
 */
namespace Aurora
{ 
    public interface IEventReceiver<T> where T : IEventData
    {
        void Triggered(T data); 
    }
}
