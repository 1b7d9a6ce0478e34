/*
 * Wraps a completion handler so that events from a remoting proxy have each channel's receiver
 * data copied into a static, reusable array chosen by index. That data may arrive whole or in
 * chunks spread over several events, and the wrapped handler runs only once both channels are
 * ready. Create builds a shim and returns its CompleteEventShim as the delegate to register.
 * Double and float data take parallel paths that share the readiness flags but keep separate write
 * offsets and array tables. Local senders, and remote events with no receiver data, go straight to
 * the wrapped handler.
 */
using System;                               //for EventHandler
using System.Collections;
using System.Runtime.Remoting;
using Agilent.Physics;
using Agilent.SAPhysics.BBIQ;               //for CompleteEventHandler

namespace Agilent.SAPhysics.BBIQ
{

    public class EventShim1 : PhysicsResultShim1
    {
        /// <summary>
        /// Called with the original sender and the same args object; for remote data its receiver
        /// arrays are first repointed to the shared final arrays.
        /// </summary>
        private CompleteEventHandler m_CompleteEvent;

        // hashtables are used to store the final results, keyed by the array index,
        // so that the results arrays can be re-used by later events; synchronized, as shims on other
        // slots may add theirs from other threads.
        static Hashtable m_FinalDataChAArrays = Hashtable.Synchronized(new Hashtable());
        static Hashtable m_FinalDataChBArrays = Hashtable.Synchronized(new Hashtable());
        static Hashtable m_FinalDataChAFloatArrays = Hashtable.Synchronized(new Hashtable());
        static Hashtable m_FinalDataChBFloatArrays = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// Kept per shim, so readiness from one channel's event carries over to this shim's next
        /// event only.
        /// </summary>
        private bool[] m_ChannelReady = new bool[2];

        /// <summary>
        /// Running write offsets into the double destination arrays, one per channel, reset by
        /// chunk zero and advanced by each non-final chunk's length.
        /// </summary>
        private int[] m_DestIndex = new int[2];
        /// <summary>
        /// Float counterpart of m_DestIndex, kept apart from the double offsets.
        /// </summary>
        private int[] m_DestIndexFloat = new int[2];
        /// <summary>
        /// Key into the static tables; shims built with the same index share, and overwrite, the
        /// same destination arrays.
        /// </summary>
        private int m_FinalDataArrayIndex;

        /// <summary>
        /// Uses index 0, so every shim made through this constructor shares one set of destination
        /// arrays.
        /// </summary>
        private EventShim1(CompleteEventHandler completeEvent)
        {
            m_CompleteEvent += completeEvent;
            m_FinalDataArrayIndex = 0;
        }

        private EventShim1(CompleteEventHandler completeEvent, int arrayListIndex)
        {
            m_CompleteEvent += completeEvent;
            m_FinalDataArrayIndex = arrayListIndex;
        }
        
        /// <summary>
        /// Each channel holds AcquisitionPoints times two values, so 1000 points gives 2000 values.
        /// A single-chunk channel is copied whole and marked ready, and a multi-chunk one goes
        /// through ChunkDoubles or ChunkFloats. Until both flags are set, the event is absorbed and
        /// readiness carries over to the next event.
        /// </summary>
        public void CompleteEventShim(object sender, Object outputs)
        {
            ICompleteEventArgs args = (ICompleteEventArgs)outputs;

            // Only proxied senders go through reassembly; a local sender skips to the else branch
            // and is forwarded at once.
            if (RemotingServices.IsTransparentProxy(sender)) // Check only if remote object 
            {
                // Double data takes precedence: if either double channel is present, float data in
                // the same event is ignored.
                if ((args.ReceiverDataChA != null) || (args.ReceiverDataChB != null))
                {
                    if (args.ReceiverDataChA != null)
                    {
                        // Grows the channel A array before any copy, since the copies below write
                        // up to AcquisitionPoints[0]*2 elements and would throw if the stored
                        // array were shorter.
                        AllocateFinalDataArrayIfNeeded(m_FinalDataChAArrays, args.AcquisitionPoints[0] * 2);

                        // A ChunkCount of 1 or less means the whole channel arrived in this event.
                        if (args.ChunkCount[0] > 1)
                        {
                            ChunkDoubles(sender, args, 0);
                        }
                        else
                        {
                            double[] destArray = (double[])m_FinalDataChAArrays[m_FinalDataArrayIndex];
                            System.Array.Copy(args.ReceiverDataChA, 0, destArray, 0, args.AcquisitionPoints[0]*2);
                            m_ChannelReady[0] = true;
                        }
                    }

                    // Channel B is handled independently, so one event may carry A only, B only,
                    // or both, and readiness left from an earlier event still counts.
                    if (args.ReceiverDataChB != null)
                    {
                        AllocateFinalDataArrayIfNeeded(m_FinalDataChBArrays, args.AcquisitionPoints[1] * 2);
                        
                        if (args.ChunkCount[1] > 1)
                        {
                            ChunkDoubles(sender, args, 1);
                        }
                        else
                        {
                            double[] destArray = (double[])m_FinalDataChBArrays[m_FinalDataArrayIndex];
                            System.Array.Copy(args.ReceiverDataChB, 0, destArray, 0, args.AcquisitionPoints[1] * 2);
                            m_ChannelReady[1] = true;
                        }
                    }

                    // The args are repointed to the shared arrays here, just before the handler is
                    // invoked at the end of the method.
                    if (m_ChannelReady[0] && m_ChannelReady[1])
                    {
                        args.SetReceiverDataChA((double[])m_FinalDataChAArrays[m_FinalDataArrayIndex]);
                        args.SetReceiverDataChB((double[])m_FinalDataChBArrays[m_FinalDataArrayIndex]);
                    }
                }
                else if ((args.ReceiverDataChAFloat != null) || (args.ReceiverDataChBFloat != null))
                {
                    // Same sequence as the double path, using the float tables and float offsets.
                    if (args.ReceiverDataChAFloat != null)
                    {
                        AllocateFinalDataFloatArrayIfNeeded(m_FinalDataChAFloatArrays, args.AcquisitionPoints[0] * 2);

                        if (args.ChunkCount[0] > 1)
                        {
                            ChunkFloats(sender, args, 0);
                        }
                        else
                        {
                            float[] destArray = (float[])m_FinalDataChAFloatArrays[m_FinalDataArrayIndex];
                            System.Array.Copy(args.ReceiverDataChAFloat, 0, destArray, 0, args.AcquisitionPoints[0]*2);
                            m_ChannelReady[0] = true;
                        }
                    }

                    if (args.ReceiverDataChBFloat != null)
                    {
                        AllocateFinalDataFloatArrayIfNeeded(m_FinalDataChBFloatArrays, args.AcquisitionPoints[1] * 2);

                        if (args.ChunkCount[1] > 1)
                        {
                            ChunkFloats(sender, args, 1);
                        }
                        else
                        {
                            float[] destArray = (float[])m_FinalDataChBFloatArrays[m_FinalDataArrayIndex];
                            System.Array.Copy(args.ReceiverDataChBFloat, 0, destArray, 0, args.AcquisitionPoints[1]*2);
                            m_ChannelReady[1] = true;
                        }
                    }

                    if (m_ChannelReady[0] && m_ChannelReady[1])
                    {
                        args.SetReceiverDataChAFloat((float[])m_FinalDataChAFloatArrays[m_FinalDataArrayIndex]);
                        args.SetReceiverDataChBFloat((float[])m_FinalDataChBFloatArrays[m_FinalDataArrayIndex]);
                    }
                }
                else // all receiver data is null, indicates no local data
                {
                    // With no receiver data there is nothing to assemble, so the event counts as
                    // complete for both channels.
                    m_ChannelReady[0] = true;
                    m_ChannelReady[1] = true;
                }
            }
            else // IsTransparentProxy == false.
            {
                m_ChannelReady[0] = true;
                m_ChannelReady[1] = true;
            }

            // Both flags are cleared before the call, so the next acquisition starts with neither
            // channel ready.
            if (m_ChannelReady[0] && m_ChannelReady[1])
            {
                m_ChannelReady[0] = false;
                m_ChannelReady[1] = false;
                m_CompleteEvent(sender, args);   //calls complete event handler
            }   
        }

        /// <summary>
        /// Appends one chunk of a channel into the shared destination array at that channel's running
        /// write offset.
        /// </summary>
        public void ChunkDoubles(Object sender, ICompleteEventArgs args, int channel)
        {
            // Chunk zero resets the channel's offset, so a new acquisition overwrites from the start
            // of the reused array.
            if (args.ChunkIndex[channel] == 0)
            {
                m_DestIndex[channel] = 0;
            }

            // The last chunk copies only what remains up to AcquisitionPoints*2 rather than its
            // own length. For example, with 1000 points and chunks of 800, chunk 0 writes at 0,
            // chunk 1 at 800, and the last copies 2000 - 1600 = 400.
            if (args.ChunkIndex[channel] == (args.ChunkCount[channel] - 1))
            {
                int remainingLength = args.AcquisitionPoints[channel] * 2 - m_DestIndex[channel];
                if (channel == 0)
                {
                    double[] destArray = (double[])m_FinalDataChAArrays[m_FinalDataArrayIndex];
                    System.Array.Copy(args.ReceiverDataChA, 0, destArray, m_DestIndex[channel], remainingLength);
                }
                else
                {
                    double[] destArray = (double[])m_FinalDataChBArrays[m_FinalDataArrayIndex];
                    System.Array.Copy(args.ReceiverDataChB, 0, destArray, m_DestIndex[channel], remainingLength);
                }
                // Only the last chunk marks the channel ready. Chunks must arrive in index order,
                // because the offset only accumulates and chunk indices are not used to place
                // data.
                m_ChannelReady[channel] = true;
            }
            else
            {
                if (channel == 0)
                {
                    double[] destArray = (double[])m_FinalDataChAArrays[m_FinalDataArrayIndex];
                    System.Array.Copy(args.ReceiverDataChA, 0, destArray, m_DestIndex[channel], args.ReceiverDataChA.Length);
                    // Non-final chunks are copied at their full length, which moves the next
                    // chunk's start forward.
                    m_DestIndex[channel] += args.ReceiverDataChA.Length;
                }
                else
                {
                    double[] destArray = (double[])m_FinalDataChBArrays[m_FinalDataArrayIndex];
                    System.Array.Copy(args.ReceiverDataChB, 0, destArray, m_DestIndex[channel], args.ReceiverDataChB.Length);
                    m_DestIndex[channel] += args.ReceiverDataChB.Length;
                }
                //this channel is not ready yet.
            }
        }

        /// <summary>
        /// Float version of the chunk assembler, with its own running offsets separate from the
        /// double ones.
        /// </summary>
        public void ChunkFloats(Object sender, ICompleteEventArgs args, int channel)
        {
            // Follows the same steps as ChunkDoubles on the float tables and m_DestIndexFloat; the
            // same worked example applies.
            if (args.ChunkIndex[channel] == 0)
            {
                m_DestIndexFloat[channel] = 0;
            }

            if (args.ChunkIndex[channel] == (args.ChunkCount[channel] - 1))
            {
                int remainingLength = args.AcquisitionPoints[channel] * 2 - m_DestIndexFloat[channel];
                if (channel == 0)
                {
                    float[] destArray = (float[])m_FinalDataChAFloatArrays[m_FinalDataArrayIndex];
                    System.Array.Copy(args.ReceiverDataChAFloat, 0, destArray, m_DestIndexFloat[channel], remainingLength);
                }
                else
                {
                    float[] destArray = (float[])m_FinalDataChBFloatArrays[m_FinalDataArrayIndex];
                    System.Array.Copy(args.ReceiverDataChBFloat, 0, destArray, m_DestIndexFloat[channel], remainingLength);
                }
                m_ChannelReady[channel] = true;
            }
            else
            {
                if (channel == 0)
                {
                    float[] destArray = (float[])m_FinalDataChAFloatArrays[m_FinalDataArrayIndex];
                    System.Array.Copy(args.ReceiverDataChAFloat, 0, destArray, m_DestIndexFloat[channel], 
                        args.ReceiverDataChAFloat.Length);
                    m_DestIndexFloat[channel] += args.ReceiverDataChAFloat.Length;
                }
                else
                {
                    float[] destArray = (float[])m_FinalDataChBFloatArrays[m_FinalDataArrayIndex];
                    System.Array.Copy(args.ReceiverDataChBFloat, 0, destArray, m_DestIndexFloat[channel], 
                        args.ReceiverDataChBFloat.Length);
                    m_DestIndexFloat[channel] += args.ReceiverDataChBFloat.Length;
                }
                //this channel is not ready yet.
            }
        }

        /// <summary>
        /// Returns a delegate bound to a new shim, and that shim's readiness flags and offsets last
        /// as long as the delegate is held.
        /// </summary>
        static public CompleteEventHandler Create(CompleteEventHandler target)
        {
            EventShim1 eventShim = new EventShim1(target);
            return new CompleteEventHandler(eventShim.CompleteEventShim);
        }

        /// <summary>
        /// arrayListIndex selects which entries of the static tables this shim writes, letting
        /// callers keep separate result buffers per index.
        /// </summary>
        static public CompleteEventHandler Create(CompleteEventHandler target, int arrayListIndex)
        {
            EventShim1 eventShim = new EventShim1(target, arrayListIndex);
            return new CompleteEventHandler(eventShim.CompleteEventShim);
        }

        // Finding an array of the same index and sufficient length allows us to re-use that array,
        // saving unnecessary memory allocations.
        private void AllocateFinalDataArrayIfNeeded(Hashtable arrays, int length)
        {
            if (!arrays.ContainsKey(m_FinalDataArrayIndex))
            {
                arrays.Add(m_FinalDataArrayIndex, new double[length]);
            }
            else
            {
                // Arrays only grow: a request for 1500 against a stored 2000 reuses it, while one
                // for 3000 replaces it with a new zeroed array and drops the old contents.
                if (((double[])arrays[m_FinalDataArrayIndex]).Length < length)
                {
                    arrays.Remove(m_FinalDataArrayIndex);
                    arrays.Add(m_FinalDataArrayIndex, new double[length]);
                }
            }
        }

        /// <summary>
        /// Float counterpart with the same grow-only rule on the float tables.
        /// </summary>
        private void AllocateFinalDataFloatArrayIfNeeded(Hashtable arrays, int length)
        {
            if (!arrays.ContainsKey(m_FinalDataArrayIndex))
            {
                arrays.Add(m_FinalDataArrayIndex, new float[length]);
            }
            else
            {
                if (((float[])arrays[m_FinalDataArrayIndex]).Length < length)
                {
                    arrays.Remove(m_FinalDataArrayIndex);
                    arrays.Add(m_FinalDataArrayIndex, new float[length]);
                }
            }
        }

    }
}
