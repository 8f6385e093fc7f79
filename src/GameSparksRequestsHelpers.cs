using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Backend requests that failed and wait to be sent again. GameSparksManager queues them and
/// saves the queue, so they are replayed even after a restart.
/// </summary>
public static class GameSparksRequestsHelpers
{
    public enum GameSparksConnectionError
    {
        ModifyCurrency,
        GachaGrant,
        GachaConsume
    }

    /// <summary>
    /// One failed request: what it was and its arguments in call order (ModifyCurrency: currency
    /// type, amount; GachaGrant: pack id, amount; GachaConsume: pack id). Read back from the save,
    /// numbers come as long and enums as their number.
    /// </summary>
    [Serializable]
    public class PendingRequest
    {
        public GameSparksConnectionError errorType;
        public List<object> Args = new List<object>();
    }

    [Serializable]
    public class GameSparkRequestHandler
    {
        /// <summary>
        /// Seconds to wait for an answer. A failure whose answer GameSparksManager cannot read
        /// never calls back (nor queues the request again), so after this the request is queued
        /// again here and the queue moves on.
        /// </summary>
        private const float c_answerTimeout = 10f;

        [JsonProperty]
        private List<PendingRequest> _pendingRequests = new List<PendingRequest>();

        public void EnqueueForProcessingLater(PendingRequest request)
        {
            _pendingRequests.Add(request);
        }

        /// <summary>
        /// Drops the request queued last, for callers that retry it themselves.
        /// </summary>
        public void DequeueLastItem()
        {
            if (_pendingRequests.Count > 0)
            {
                _pendingRequests.RemoveAt(_pendingRequests.Count - 1);
            }
        }

        /// <summary>
        /// Sends the queued requests again, oldest first, each after the answer to the one before
        /// (or the timeout). A request that fails again is queued anew by GameSparksManager, behind
        /// the others, and waits for the next call.
        /// </summary>
        public IEnumerator ProcessQueue()
        {
            int count = _pendingRequests.Count;
            for (int i = 0; i < count && _pendingRequests.Count > 0; i++)
            {
                PendingRequest request = _pendingRequests[0];
                _pendingRequests.RemoveAt(0);

                bool answered = false;
                Action onAnswer = () => answered = true;

                switch (request.errorType)
                {
                    case GameSparksConnectionError.ModifyCurrency:
                        GameSparksManager.ModifyCurrency((ECurrencyTypes)Convert.ToInt32(request.Args[0]), Convert.ToInt32(request.Args[1]), onAnswer, onAnswer);
                        break;
                    case GameSparksConnectionError.GachaGrant:
                        GameSparksManager.GrantGacha(Convert.ToString(request.Args[0]), Convert.ToInt32(request.Args[1]), onAnswer, onAnswer);
                        break;
                    case GameSparksConnectionError.GachaConsume:
                        GameSparksManager.ConsumeGacha(Convert.ToString(request.Args[0]), onAnswer, onAnswer);
                        break;
                }

                float waited = 0f;
                while (!answered && waited < c_answerTimeout)
                {
                    waited += Time.unscaledDeltaTime;
                    yield return null;
                }

                if (!answered)
                {
                    _pendingRequests.Add(request);
                }
            }
        }
    }
}
