/*
 * Extends IPhysicsAlgorithm with a pre-execution step that takes parameters and an abort handler,
 * plus per-channel double or float reads.
 */
using System;

namespace Agilent.Physics
{
	public interface IPhysicsAlgorithm2 : IPhysicsAlgorithm
	{
		bool PreExecute(IPhysicsParameters parameters, IPhysicsAbortHandler abortHandler);
		double[] DataRead(int channel, int offset, int length, Guid resourceHandle);
		float[] DataReadFloat(int channel, int offset, int length, Guid resourceHandle);
		int DataReadLength();
	}
}
