/*
 * Declares the completion and wait-for-trigger delegates and an interface that adds and removes
 * handlers, each tied to a Guid. It also declares the contract for completion arguments:
 * per-channel acquisition points, double or float receiver data for channels A and B, and chunk
 * index and count arrays, each with a setter.
 */
using System;
using Agilent.Physics;

namespace Agilent.SAPhysics.BBIQ
{

	public delegate void CompleteEventHandler(object sender, Object outputs);

	public delegate void WaitForTriggerEventHandler(object sender, EventArgs e);

	public interface IBBIQEventsAlgorithm
	{
		void AddCompleteEventHandler(CompleteEventHandler d, Guid guid);
		void RemoveCompleteEventHandler(CompleteEventHandler d, Guid guid);
		void AddTriggeredEventHandler(EventHandler d, Guid guid);
		void RemoveTriggeredEventHandler(EventHandler d, Guid guid);
		void AddWaitForTriggerEventHandler(WaitForTriggerEventHandler d, Guid guid);
		void RemoveWaitForTriggerEventHandler(WaitForTriggerEventHandler d, Guid guid);
    }

	public interface ICompleteEventArgs
	{
		int[] AcquisitionPoints{get;}
		double[] ReceiverDataChA{get;}
		double[] ReceiverDataChB{get;}
		float[] ReceiverDataChAFloat{get;}
		float[] ReceiverDataChBFloat{get;}
		/// <summary>
		/// EventShim1 reads ChunkIndex and ChunkCount per channel, element 0 for A and 1 for B, to
		/// reassemble data that arrives split across events.
		/// </summary>
		int[] ChunkIndex{get;}
		int[] ChunkCount{get;}
		void SetAcquisitionPoints(int[] arg);
		void SetReceiverDataChA(double[] arg);
		void SetReceiverDataChB(double[] arg);
		void SetReceiverDataChAFloat(float[] arg);
		void SetReceiverDataChBFloat(float[] arg);
		void SetChunkIndex(int[] arg);
		void SetChunkCount(int[] arg);

	}
}
