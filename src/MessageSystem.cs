/*
 * Shows short on-screen messages, each with its own remaining display time, and caps how many are
 * visible at once. ShowMessage creates a message slab under the given parent and records its time.
 * Simulate must be called with the elapsed unscaled time to count that time down and remove
 * expired slabs. Both the cap and the default duration come from game config when the system is
 * constructed.
 */
using Infrastructure;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
    public class MessageSystem
    {
        protected Transform messagesParent;
        protected Dictionary<MessageSlabScript, float> messageObjects;
        protected int maxMessages;
        protected float defaultDisplayTime;

        public MessageSystem(Transform messagesParent)
        {
            this.messagesParent = messagesParent;
            this.messageObjects = new Dictionary<MessageSlabScript, float>();
            this.maxMessages = GameConfig.Config.GetValue<int>("display.error-messages.max-messages");
            this.defaultDisplayTime = GameConfig.Config.GetValue<float>("display.error-messages.display-time");
        }

        public void ShowMessage(string message, Color color, float displayTime = 0f)
        {
            // A zero or negative display time falls back to the configured default.
            if (displayTime <= 0)
                displayTime = this.defaultDisplayTime;

            MessageSlabScript slab = Utils.InstantiateChild<MessageSlabScript>(ResourceLoader<MessageSlabScript>.GetResource("Prefabs/UI/MessagePrefab", false), this.messagesParent);
            slab.Initialize(message, color);

            this.messageObjects[slab] = displayTime;

            // get rid of oldest messages
            if (this.messageObjects.Count > this.maxMessages)
            {
                // Removes the message with the least time left, which is not always the oldest.
                // For example, with a cap of 3 and remaining times 1.2, 4 and 5, adding a message
                // with 5 removes the 1.2 message.
                MessageSlabScript toKill = this.messageObjects.OrderBy(x => x.Value).First().Key;
                UnityEngine.Object.Destroy(toKill.gameObject);
                this.messageObjects.Remove(toKill);
            }
        }

        public void Simulate(float unscaledTime)
        {
            // Iterates over a copy of the keys because entries are removed inside the loop.
            foreach (MessageSlabScript slab in this.messageObjects.Keys.ToList())
            {
                this.messageObjects[slab] -= unscaledTime;
                // A message is removed only once its time goes strictly below zero.
                if (this.messageObjects[slab] < 0)
                {
                    UnityEngine.Object.Destroy(slab.gameObject);
                    this.messageObjects.Remove(slab);
                }
            }
        }
    }
}
