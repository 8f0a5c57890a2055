// Stand-in for UnityEngine.AsyncOperation and ResourceRequest: an operation a coroutine can wait for.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        volatile bool done;

        public bool isDone { get { return done; } }

        internal void Complete()
        {
            done = true;
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object loaded;

        public Object asset { get { return loaded; } }
    }
}
