/*
 * Turns each GSData entry in data into a queued gacha item, then lets callers take items one at a
 * time or collect all queued items without removing them.
 */
using UnityEngine;
using GameSparks.Core;

namespace GachaSystem
{
    public class CommonGacha : GenericGacha
    {
        public CommonGacha(GSData response, string id) : base(response, id)
        {

        }

        public override void GenerateItems()
        {
            foreach (GSData i in data)
            {
                GenericGachaItem goal = new GenericGachaItem();
                goal.ID = i.GetString("id"); ;
                // Value throws if an entry has no amount, so every entry must carry one.
                goal.Qty = i.GetInt("amount").Value;
                goal.Generate(this, false);
                ItemQueue.Enqueue(goal);
            }
        }

        public override GenericGachaItem DequeueItem()
        {
            // Returns null rather than throwing when the queue is empty.
            if (ItemQueue.Count <= 0)
                return null;

            return ItemQueue.Dequeue();
        }

        public override void CollectItems()
        {
            foreach(GenericGachaItem i in ItemQueue)
            {
                i.Collect();
            }
        }
    }
}
