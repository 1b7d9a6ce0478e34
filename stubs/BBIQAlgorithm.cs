// Stand-in for the instrument's BBIQ algorithm: it raises the events that the instrument raises
// for one acquisition, handing the receiver data in chunks.
using System;
using System.Collections;
using Agilent.SAPhysics.BBIQ;

namespace InstrumentStandIn
{
    public class BBIQAlgorithm : MarshalByRefObject, IBBIQEventsAlgorithm
    {
        private Hashtable m_CompleteEvents = new Hashtable();
        private Hashtable m_TriggeredEvents = new Hashtable();
        private Hashtable m_WaitForTriggerEvents = new Hashtable();

        public void AddCompleteEventHandler(CompleteEventHandler d, Guid guid) { m_CompleteEvents[guid] = d; }
        public void RemoveCompleteEventHandler(CompleteEventHandler d, Guid guid) { m_CompleteEvents.Remove(guid); }
        public void AddTriggeredEventHandler(EventHandler d, Guid guid) { m_TriggeredEvents[guid] = d; }
        public void RemoveTriggeredEventHandler(EventHandler d, Guid guid) { m_TriggeredEvents.Remove(guid); }
        public void AddWaitForTriggerEventHandler(WaitForTriggerEventHandler d, Guid guid) { m_WaitForTriggerEvents[guid] = d; }
        public void RemoveWaitForTriggerEventHandler(WaitForTriggerEventHandler d, Guid guid) { m_WaitForTriggerEvents.Remove(guid); }

        /// <summary>
        /// Runs one acquisition; the channels are both double[] or both float[], a point is two elements.
        /// </summary>
        public void Acquire(Array chA, Array chB, int chunkLength)
        {
            foreach (WaitForTriggerEventHandler d in m_WaitForTriggerEvents.Values)
            {
                d(this, EventArgs.Empty);
            }
            foreach (EventHandler d in m_TriggeredEvents.Values)
            {
                d(this, EventArgs.Empty);
            }

            int[] points = new int[] { chA == null ? 0 : chA.Length / 2, chB == null ? 0 : chB.Length / 2 };
            foreach (CompleteEventHandler d in m_CompleteEvents.Values)
            {
                if (chA == null && chB == null)
                {
                    d(this, new CompleteEventArgs());
                }
                RaiseChunks(d, chA, 0, points, chunkLength);
                RaiseChunks(d, chB, 1, points, chunkLength);
            }
        }

        private void RaiseChunks(CompleteEventHandler d, Array data, int channel, int[] points, int chunkLength)
        {
            if (data == null)
            {
                return;
            }
            int chunkCount = (data.Length + chunkLength - 1) / chunkLength;
            for (int i = 0; i < chunkCount; i++)
            {
                Array chunk = Array.CreateInstance(data.GetType().GetElementType(),
                    Math.Min(chunkLength, data.Length - i * chunkLength));
                Array.Copy(data, i * chunkLength, chunk, 0, chunk.Length);

                CompleteEventArgs args = new CompleteEventArgs();
                args.SetAcquisitionPoints(points);
                int[] chunkIndex = new int[2];
                int[] chunkCounts = new int[2];
                chunkIndex[channel] = i;
                chunkCounts[channel] = chunkCount;
                args.SetChunkIndex(chunkIndex);
                args.SetChunkCount(chunkCounts);
                if (chunk is double[])
                {
                    if (channel == 0) args.SetReceiverDataChA((double[])chunk);
                    else args.SetReceiverDataChB((double[])chunk);
                }
                else
                {
                    if (channel == 0) args.SetReceiverDataChAFloat((float[])chunk);
                    else args.SetReceiverDataChBFloat((float[])chunk);
                }
                d(this, args);
            }
        }
    }
}
