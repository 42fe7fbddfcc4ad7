using System.Collections;
using System.Security;
using UnityEngine.Events;

namespace EvviVan
{
    /*
     * IRequest
     * 
     * Description
     * This interface defines an abstract request that can get started.
     * To be disposable to be destroyed or recycled
     */
    public interface IRequest : System.IDisposable
    {
        bool isDone { get; }
        bool isLoading { get; }
        bool succeeded { get; }
        bool isBlocking { get; }
        bool isForced { get; }

        float progress { get; }
        int size { get; }

        string error { get; }

        /// <summary>
        /// Start returns an IEnumerator, so it runs as a Unity coroutine. isDone, progress and
        /// error reflect its state.
        /// </summary>
        IEnumerator Start();
        /// <summary>
        /// All three callbacks default to null, so callers pass only the ones they need.
        /// UnregisterCallbacks takes the same three.
        /// </summary>
        void RegisterCallbacks(UnityAction<IRequest> onComplete = null, UnityAction<IRequest> onFailed = null, UnityAction<float> onProgress = null);
        void UnregisterCallbacks(UnityAction<IRequest> onComplete = null, UnityAction<IRequest> onFailed = null, UnityAction<float> onProgress = null);
    }
}
