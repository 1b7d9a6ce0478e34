/*
 * Wraps a probe-setup completion handler in a shim object. Create builds the shim and returns its
 * CompleteEventShim as a new delegate, which passes sender and outputs unchanged to the wrapped
 * handler, with none of the BBIQ shim's reassembly.
 */
using System;                               //for EventHandler
using Agilent.Physics;
using Agilent.SAPhysics.BBIQ;
using Agilent.SAPhysics.ProbeSetup;       //for CompleteEventHandler

namespace Agilent.SAPhysics.ProbeSetup
{
    public class EventShim1 : PhysicsResultShim1
    {
        private CompleteEventHandler m_CompleteEvent;
        
        private EventShim1(CompleteEventHandler completeEvent)
        {
            m_CompleteEvent += completeEvent;
        }

        public void CompleteEventShim(object sender, Object outputs)
        {
            m_CompleteEvent(sender, outputs);
        }

        static public CompleteEventHandler Create(CompleteEventHandler target)
        {
            EventShim1 eventShim = new EventShim1(target);
            return new CompleteEventHandler(eventShim.CompleteEventShim);
        }
    }
}
