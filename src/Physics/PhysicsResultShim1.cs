using System;

namespace Agilent.Physics
{
	/// <summary>
	/// Stays in the client's domain so that a remote algorithm calls the shim back through a proxy.
	/// </summary>
	public class PhysicsResultShim1 : MarshalByRefObject
	{
		/// <summary>
		/// No lease, so a subscription outlives the time between two acquisitions.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
