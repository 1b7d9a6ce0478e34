/*
 * Declares the probe-setup completion delegate and an interface that adds and removes such
 * handlers, each tied to a Guid.
 */
using System;
using Agilent.Physics;

namespace Agilent.SAPhysics.ProbeSetup
{
	public delegate void CompleteEventHandler(object sender, Object outputs);

	public interface IProbeSetupEventsAlgorithm
	{
		void AddCompleteEventHandler(CompleteEventHandler d, Guid guid);
		void RemoveCompleteEventHandler(CompleteEventHandler d, Guid guid);
	}
}
