/*
 * Task item contract: cancel it, or process it asynchronously.
 */
namespace ValneTia.Tasks
{
    public interface ITaskItem
    {
        void Cancel();
        void AsyncProcessTask();
    }
}
