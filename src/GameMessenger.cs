/*
 * Relays messages through one static table of handlers per message. Subscribe adds a handler to
 * the ones already there (null plus a handler gives that handler alone), Send calls the chain with
 * its parameter, and UnsubscribeAll empties the table.
 */
using System;
using System.Collections.Generic;

public static class GameMessenger
{
    public enum Messages { SlomoRun, NeedTapOnLoading }

    static Dictionary<Messages, Action<object>> _subscribers = new Dictionary<Messages, Action<object>>();

    public static void Subscribe(Messages message, Action<object> handler)
    {
        _subscribers[message] = _subscribers.GetValueOrDefault(message) + handler;
    }
    public static void Send(Messages message, object param)
    {
        if (_subscribers.TryGetValue(message, out Action<object> handlers))
            handlers(param);
    }
    public static void UnsubscribeAll()
    {
        _subscribers.Clear();
    }
}
