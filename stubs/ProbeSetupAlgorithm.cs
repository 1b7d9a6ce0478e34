// Stand-in for the instrument's probe-setup algorithm: it raises the complete event with the
// outputs that it is given.
using System;
using System.Collections;
using Agilent.SAPhysics.ProbeSetup;

namespace InstrumentStandIn
{
    public class ProbeSetupAlgorithm : MarshalByRefObject, IProbeSetupEventsAlgorithm
    {
        private Hashtable m_CompleteEvents = new Hashtable();

        public void AddCompleteEventHandler(CompleteEventHandler d, Guid guid) { m_CompleteEvents[guid] = d; }
        public void RemoveCompleteEventHandler(CompleteEventHandler d, Guid guid) { m_CompleteEvents.Remove(guid); }

        public void Complete(Object outputs)
        {
            foreach (CompleteEventHandler d in m_CompleteEvents.Values)
            {
                d(this, outputs);
            }
        }
    }
}
