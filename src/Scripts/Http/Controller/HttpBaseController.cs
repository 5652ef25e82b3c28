/*
 * Base class for HTTP request handlers. Initialize gives each handler the MainController and the
 * main thread's SynchronizationContext, and a request is handled through either a synchronous or
 * an asynchronous entry point.
 */
using System.Net;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

public abstract class HttpBaseController
{
    protected MainController MainController;
    protected SynchronizationContext MainThread;


    /// <summary>
    /// Each default forwards to the other, so a subclass must override at least one of them.
    /// </summary>
    public virtual void ProcessRequest(HttpListenerContext context) => ProcessRequestAsync(context).Forget();
    public virtual UniTaskVoid ProcessRequestAsync(HttpListenerContext context) { ProcessRequest(context); return default; }


    public void Initialize(MainController mainController, SynchronizationContext mainThread)
    {
        this.MainController = mainController;
        MainThread = mainThread;
    }

    
}
