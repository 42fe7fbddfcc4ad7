using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvviVan
{
    /// <summary>
    /// Runs every request's Start() as a coroutine. Forced requests start at once; the others wait
    /// in order for one of DataStore.maxRequests slots. Blocking requests wait on requests of their
    /// own, so they get at most all slots but one: a request that waits on nothing always finds a
    /// slot, and no chain of requests can deadlock. Requests are started from Update/LateUpdate,
    /// never inside AddRequest, because Request's constructor calls it before the subclass has set
    /// its fields.
    /// </summary>
    public class RequestManager : MonoBehaviour
    {
        private static RequestManager _instance;

        private List<IRequest> _queue = new List<IRequest>();
        private List<IRequest> _running = new List<IRequest>();

        public static RequestManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<RequestManager>();
                    if (_instance == null)
                    {
                        GameObject singleton = new GameObject("[RequestManager]");
                        _instance = singleton.AddComponent<RequestManager>();
                        DontDestroyOnLoad(singleton);
                    }
                }
                return _instance;
            }
        }

        public void AddRequest(IRequest request)
        {
            if (request != null && !_queue.Contains(request) && !_running.Contains(request))
            {
                _queue.Add(request);
            }
        }

        void Update()
        {
            StartQueuedRequests();
        }

        void LateUpdate()
        {
            StartQueuedRequests();
        }

        private void StartQueuedRequests()
        {
            int maxRequests = Mathf.Max(1, DataStore.maxRequests);
            int maxBlocking = Mathf.Max(1, maxRequests - 1);

            int i = 0;
            while (i < _queue.Count)
            {
                IRequest request = _queue[i];
                bool canStart = request.isForced;
                if (!canStart)
                {
                    int running = 0;
                    int blocking = 0;
                    foreach (IRequest r in _running)
                    {
                        if (!r.isForced)
                        {
                            running++;
                            if (r.isBlocking)
                            {
                                blocking++;
                            }
                        }
                    }
                    canStart = running < maxRequests && (!request.isBlocking || blocking < maxBlocking);
                }

                if (canStart)
                {
                    _queue.RemoveAt(i);
                    _running.Add(request);
                    StartCoroutine(RunRequest(request));
                }
                else
                {
                    i++;
                }
            }
        }

        private IEnumerator RunRequest(IRequest request)
        {
            try
            {
                yield return request.Start();
            }
            finally
            {
                _running.Remove(request);
            }
        }
    }
}
