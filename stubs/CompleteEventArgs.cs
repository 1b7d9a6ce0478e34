// Stand-in for the instrument's BBIQ completion event args: it crosses the AppDomain boundary by value.
using System;
using Agilent.SAPhysics.BBIQ;

namespace InstrumentStandIn
{
    [Serializable]
    public class CompleteEventArgs : ICompleteEventArgs
    {
        private int[] m_AcquisitionPoints;
        private double[] m_ReceiverDataChA;
        private double[] m_ReceiverDataChB;
        private float[] m_ReceiverDataChAFloat;
        private float[] m_ReceiverDataChBFloat;
        private int[] m_ChunkIndex;
        private int[] m_ChunkCount;

        public int[] AcquisitionPoints { get { return m_AcquisitionPoints; } }
        public double[] ReceiverDataChA { get { return m_ReceiverDataChA; } }
        public double[] ReceiverDataChB { get { return m_ReceiverDataChB; } }
        public float[] ReceiverDataChAFloat { get { return m_ReceiverDataChAFloat; } }
        public float[] ReceiverDataChBFloat { get { return m_ReceiverDataChBFloat; } }
        public int[] ChunkIndex { get { return m_ChunkIndex; } }
        public int[] ChunkCount { get { return m_ChunkCount; } }

        public void SetAcquisitionPoints(int[] arg) { m_AcquisitionPoints = arg; }
        public void SetReceiverDataChA(double[] arg) { m_ReceiverDataChA = arg; }
        public void SetReceiverDataChB(double[] arg) { m_ReceiverDataChB = arg; }
        public void SetReceiverDataChAFloat(float[] arg) { m_ReceiverDataChAFloat = arg; }
        public void SetReceiverDataChBFloat(float[] arg) { m_ReceiverDataChBFloat = arg; }
        public void SetChunkIndex(int[] arg) { m_ChunkIndex = arg; }
        public void SetChunkCount(int[] arg) { m_ChunkCount = arg; }
    }
}
