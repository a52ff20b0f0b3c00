// Stand-in for Java.Lang (Mono.Android's Java peer types): Object and Runnable as the app uses them.
namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }

        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { Handle = handle; }

        public IntPtr Handle { get; protected set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases nothing here, unlike Mono.Android, where disposing frees the Java peer's JNI
        /// reference.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }
    }

    public interface IRunnable
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        private readonly Action action;

        public Runnable(Action action) { this.action = action; }

        public virtual void Run() => action?.Invoke();
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
}
