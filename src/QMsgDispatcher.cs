/*
 * A static publish-subscribe registry keyed by MsgName. Each receiver/callback pair is stored at
 * most once per message. SendGlobalMsg first drops handlers whose receiver is a destroyed Unity
 * object, then calls the rest with the parameter list. The sender argument is not passed on to
 * callbacks.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 消息接收者
/// </summary>
public interface IMsgReceiver
{
}

/// <summary>
/// 消息发送者
/// </summary>
public interface IMsgSender
{
}

/// <summary>
/// 全局消息分发 (QMsgChannel.Global)
/// </summary>
public static class QMsgDispatcher
{
    public class VoidDelegate
    {
        public delegate void WithParams(params object[] paramList);
    }

    private class MsgHandler
    {
        public IMsgReceiver receiver;
        public VoidDelegate.WithParams callback;
    }

    private static Dictionary<MsgName, List<MsgHandler>> msgHandlerDict = new Dictionary<MsgName, List<MsgHandler>>();

    public static void RegisterGlobalMsg(IMsgReceiver receiver, MsgName msgName, VoidDelegate.WithParams callback)
    {
        List<MsgHandler> handlers;
        if (!msgHandlerDict.TryGetValue(msgName, out handlers))
        {
            handlers = new List<MsgHandler>();
            msgHandlerDict.Add(msgName, handlers);
        }
        // Delegate equality compares both target and method, so registering the same method for
        // the same receiver again does nothing. A different callback for that receiver adds a
        // second handler.
        if (handlers.Exists(h => h.receiver == receiver && h.callback == callback))
        {
            return;
        }
        handlers.Add(new MsgHandler { receiver = receiver, callback = callback });
    }

    public static void UnRegisterGlobalMsg(IMsgReceiver receiver, MsgName msgName)
    {
        List<MsgHandler> handlers;
        if (msgHandlerDict.TryGetValue(msgName, out handlers))
        {
            // Every handler of this receiver for the message is removed, whatever its callback.
            handlers.RemoveAll(h => h.receiver == receiver);
        }
    }

    public static void UnRegisterAllGlobalMsg(IMsgReceiver receiver)
    {
        foreach (List<MsgHandler> handlers in msgHandlerDict.Values)
        {
            handlers.RemoveAll(h => h.receiver == receiver);
        }
    }

    public static void SendGlobalMsg(IMsgSender sender, MsgName msgName, params object[] paramList)
    {
        List<MsgHandler> handlers;
        if (!msgHandlerDict.TryGetValue(msgName, out handlers))
        {
            return;
        }
        // 已销毁的接收者不再调用
        handlers.RemoveAll(IsDestroyed);
        // Iterating over a copy lets callbacks register or unregister during dispatch without
        // breaking the loop. The repeated check skips any receiver that counts as destroyed by the
        // time its turn comes.
        foreach (MsgHandler handler in handlers.ToArray())
        {
            if (!IsDestroyed(handler))
            {
                handler.callback(paramList);
            }
        }
    }

    private static bool IsDestroyed(MsgHandler handler)
    {
        // Unity's overloaded == reports a destroyed Object as null while the reference is still
        // set. The is check is false for receivers that are not Unity Objects, so plain C#
        // receivers are never pruned.
        Object receiver = handler.receiver as Object;
        return receiver is Object && receiver == null;
    }
}
