/*
 * Generic factory whose CreateInstance returns a new T; the client uses it to build its socket.
 */
namespace TurboVUiAppController
{
    public interface IFactory<T>
    {
        T CreateInstance();
    }
}
