// Replacement for the GameSparks SDK's entry points (GS, GSTypedResponse, GameSparksSettings), served by the in-process GameSparksServer stand-in.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameSparks.Core
{
    /// <summary>
    /// The SDK's static front. GameSparksAvailable(true) is raised on a frame after the one a
    /// handler is added in (false while GameSparksServer.Offline).
    /// </summary>
    public static class GS
    {
        private static readonly List<Action<bool>> s_handlers = new List<Action<bool>>();
        private static readonly List<KeyValuePair<Action<bool>, int>> s_toNotify = new List<KeyValuePair<Action<bool>, int>>();

        public static event Action<bool> GameSparksAvailable
        {
            add
            {
                if (value == null)
                    return;
                s_handlers.Add(value);
                s_toNotify.Add(new KeyValuePair<Action<bool>, int>(value, GameSparksServer.CurrentTick));
                GameSparksServer.Attach();
            }
            remove
            {
                s_handlers.Remove(value);
                s_toNotify.RemoveAll(p => p.Key == value);
            }
        }

        /// <summary>Called by the server once a frame: tells new listeners (or all, after a change) whether it is reachable.</summary>
        internal static void Tick()
        {
            // Like an answer, the news comes on a later frame than the subscription.
            List<KeyValuePair<Action<bool>, int>> due = s_toNotify.FindAll(p => GameSparksServer.CurrentTick >= p.Value + 2);
            foreach (KeyValuePair<Action<bool>, int> pending in due)
            {
                Action<bool> handler = pending.Key;
                s_toNotify.Remove(pending);
                // Handlers of destroyed objects are dropped, as the engine reports those equal to null.
                if (handler.Target is UnityEngine.Object && (UnityEngine.Object)handler.Target == null)
                {
                    s_handlers.Remove(handler);
                    continue;
                }
                try
                {
                    handler(!GameSparksServer.Offline);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void NotifyNextFrame()
        {
            s_toNotify.Clear();
            foreach (Action<bool> handler in s_handlers)
                s_toNotify.Add(new KeyValuePair<Action<bool>, int>(handler, GameSparksServer.CurrentTick));
            GameSparksServer.Attach();
        }

        internal static void Reset()
        {
            s_handlers.Clear();
            s_toNotify.Clear();
        }
    }

    /// <summary>
    /// A response: a view over the GSData the server answered. Errors is null when the request
    /// succeeded.
    /// </summary>
    public class GSTypedResponse
    {
        protected readonly GSData response;

        public GSTypedResponse(GSData data)
        {
            response = data ?? new GSData();
        }

        public GSData Errors { get { return response.GetGSData("error"); } }

        public bool HasErrors { get { return Errors != null; } }

        public GSData ScriptData { get { return response.GetGSData("scriptData"); } }
    }
}

/// <summary>The SDK's settings asset; only the preview flag is read.</summary>
public class GameSparksSettings : ScriptableObject
{
    public static bool PreviewBuild { get; set; }
}
