using System.Net;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

public abstract class HttpBaseController
{
    protected MainController MainController;
    protected SynchronizationContext MainThread;


    public abstract void ProcessRequest(HttpListenerContext context);
    public abstract UniTaskVoid ProcessRequestAsync(HttpListenerContext context);


    public void Initialize(MainController mainController, SynchronizationContext mainThread)
    {
        this.MainController = mainController;
        MainThread = mainThread;
    }

    
}
