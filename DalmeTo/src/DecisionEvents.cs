/*
 * Delegate signatures for decision events raised around tasks, routes, route items and waiting
 * changes. Each takes the sender and a dedicated argument object.
 */
namespace DalmeTo
{
    public delegate void CallCreateTaskFromClientAsyncEventHandler(object sender, CallCreateTaskFromClientAsyncEventArgs e);
    
    public delegate void CallEnterNewRouteItemAsyncEventHandler(object sender, CallEnterNewRouteItemAsyncEventArgs e);

    public delegate void CallRouteFinishedAsyncEventHandler(object sender, CallRouteFinishedAsyncEventArgs e);

    public delegate void CallTaskFinishedAsyncEventHandler(object sender, CallTaskFinishedAsyncEventArgs e);

    /// <summary>
    /// 呼叫更改路径等待状态(变为不等待或者等待)
    /// </summary>
    public delegate void CallWaitingChangedAsyncEventHandler(object sender, CallWaitingChangedAsyncEventArgs e);

    public delegate void GenerateNewRouteEventHandler(object sender, GenerateNewRouteEventArgs e);

    /// <summary>
    /// This delegate returns a string. When several handlers are attached, invoking it returns only
    /// the last handler's result.
    /// </summary>
    public delegate string GetPropertiesAsyncEventHandler(object sender, GetPropertiesAsyncEventArgs e);
}
