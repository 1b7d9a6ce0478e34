/*
 * Declares an abort-coordination contract keyed by Guids, with paired get and release calls for an
 * AutoResetEvent and for a raw handle.
 */
using System;
using System.Threading;

namespace Agilent.Physics
{
	// Uses Guids to identify requesting/responding threads
	public interface IPhysicsAbortHandler
	{
		bool doAbort(Guid whoToAbort);
		void forceAbort();
		bool setExecutingGuid(System.Guid whoIsExecuting);
		bool abortRequested();
		AutoResetEvent getAbortEvent(ref bool abortState);
		void releaseAbortEvent();
		IntPtr getAbortEventHandle(ref bool abortState);
		void releaseAbortEventHandle();
	}
}
