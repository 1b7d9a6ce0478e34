using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using Agilent.SAPhysics.BBIQ;
using InstrumentStandIn;
using Xunit;
using ProbeSetupShim = Agilent.SAPhysics.ProbeSetup.EventShim1;

// The BBIQ shim's result tables are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EventShimTests : IDisposable
{
    /// <summary>
    /// Passing the current SetupInformation gives the new domain this domain's application base and
    /// settings.
    /// </summary>
    private AppDomain m_Instrument = AppDomain.CreateDomain("instrument", null, AppDomain.CurrentDomain.SetupInformation);
    private BBIQAlgorithm m_BBIQ;
    private List<object> m_Senders = new List<object>();
    private List<ICompleteEventArgs> m_Received = new List<ICompleteEventArgs>();

    public EventShimTests()
    {
        m_BBIQ = (BBIQAlgorithm)m_Instrument.CreateInstanceAndUnwrap(
            typeof(BBIQAlgorithm).Assembly.FullName, typeof(BBIQAlgorithm).FullName);
    }

    public void Dispose()
    {
        AppDomain.Unload(m_Instrument);
    }

    private void Handler(object sender, object outputs)
    {
        m_Senders.Add(sender);
        m_Received.Add((ICompleteEventArgs)outputs);
    }

    // Runs one remote acquisition through the shim and returns the one event that reached the handler.
    private ICompleteEventArgs AcquireOnce(CompleteEventHandler shim, Array chA, Array chB, int chunkLength)
    {
        Guid guid = Guid.NewGuid();
        m_BBIQ.AddCompleteEventHandler(shim, guid);
        m_BBIQ.Acquire(chA, chB, chunkLength);
        m_BBIQ.RemoveCompleteEventHandler(shim, guid);
        ICompleteEventArgs args = Assert.Single(m_Received);
        Assert.True(RemotingServices.IsTransparentProxy(m_Senders.Single()));
        m_Received.Clear();
        m_Senders.Clear();
        return args;
    }

    private static double[] Doubles(int from, int count)
    {
        return Enumerable.Range(from, count).Select(v => (double)v).ToArray();
    }

    private static float[] Floats(int from, int count)
    {
        return Enumerable.Range(from, count).Select(v => (float)v).ToArray();
    }

    // A remote event's chunk index of count chunks, for both channels, each channel 2 * count elements long.
    private static CompleteEventArgs Chunk(int index, int count)
    {
        CompleteEventArgs args = new CompleteEventArgs();
        args.SetAcquisitionPoints(new[] { count, count });
        args.SetChunkIndex(new[] { index, index });
        args.SetChunkCount(new[] { count, count });
        return args;
    }

    [Fact]
    public void ChunkedDoublesAreForwardedOnceAfterChannelBsLastChunk()
    {
        ICompleteEventArgs args = AcquireOnce(EventShim1.Create(Handler), Doubles(1, 10), Doubles(101, 10), 4);

        Assert.Equal(new[] { 0, 2 }, args.ChunkIndex);
        Assert.Equal(Doubles(1, 10), args.ReceiverDataChA.Take(10));
        Assert.Equal(Doubles(101, 10), args.ReceiverDataChB.Take(10));
    }

    [Fact]
    public void ChunkedFloatsAndSingleChunksAreRebuiltWhole()
    {
        CompleteEventHandler shim = EventShim1.Create(Handler);

        ICompleteEventArgs args = AcquireOnce(shim, Floats(1, 10), Floats(101, 10), 4);
        Assert.Equal(Floats(1, 10), args.ReceiverDataChAFloat.Take(10));
        Assert.Equal(Floats(101, 10), args.ReceiverDataChBFloat.Take(10));

        // Six elements with chunkLength 6 make (6 + 6 - 1) / 6 = 1 chunk per channel. The same
        // shim then switches from float to double data.
        args = AcquireOnce(shim, Floats(11, 6), Floats(21, 6), 6);
        Assert.Equal(Floats(11, 6), args.ReceiverDataChAFloat.Take(6));
        Assert.Equal(Floats(21, 6), args.ReceiverDataChBFloat.Take(6));

        args = AcquireOnce(shim, Doubles(11, 6), Doubles(21, 6), 6);
        Assert.Equal(Doubles(11, 6), args.ReceiverDataChA.Take(6));
        Assert.Equal(Doubles(21, 6), args.ReceiverDataChB.Take(6));
    }

    [Fact]
    public void EventsCarryingChunksOfBothChannelsKeepAnOffsetForEach()
    {
        CompleteEventHandler shim = EventShim1.Create(Handler);
        // Each call carries two elements of both channels, with index i of 3, so the three calls
        // cover 1 to 6 and 101 to 106.
        for (int i = 0; i < 3; i++)
        {
            CompleteEventArgs doubles = Chunk(i, 3);
            doubles.SetReceiverDataChA(Doubles(1 + 2 * i, 2));
            doubles.SetReceiverDataChB(Doubles(101 + 2 * i, 2));
            shim(m_BBIQ, doubles);
        }
        for (int i = 0; i < 3; i++)
        {
            CompleteEventArgs floats = Chunk(i, 3);
            floats.SetReceiverDataChAFloat(Floats(1 + 2 * i, 2));
            floats.SetReceiverDataChBFloat(Floats(101 + 2 * i, 2));
            shim(m_BBIQ, floats);
        }

        Assert.Equal(2, m_Received.Count);
        Assert.Equal(Doubles(1, 6), m_Received[0].ReceiverDataChA.Take(6));
        Assert.Equal(Doubles(101, 6), m_Received[0].ReceiverDataChB.Take(6));
        Assert.Equal(Floats(1, 6), m_Received[1].ReceiverDataChAFloat.Take(6));
        Assert.Equal(Floats(101, 6), m_Received[1].ReceiverDataChBFloat.Take(6));
    }

    [Fact]
    public void ShimsOnSeparateSlotsWaitForTheirOwnChannels()
    {
        // The second argument picks a slot. The asserts expect chunks sent to slot 4 not to
        // complete the acquisition gathered in slot 3.
        CompleteEventHandler first = EventShim1.Create(Handler, 3);
        CompleteEventHandler second = EventShim1.Create(Handler, 4);
        CompleteEventArgs args = Chunk(0, 1);
        args.SetReceiverDataChA(Doubles(1, 2));
        first(m_BBIQ, args);
        args = Chunk(0, 1);
        args.SetReceiverDataChB(Doubles(3, 2));
        second(m_BBIQ, args);
        Assert.Empty(m_Received);

        // Slot 3 now has both channels, so exactly one event is forwarded, holding A's 1, 2 and
        // B's 5, 6, not slot 4's 3, 4.
        args = Chunk(0, 1);
        args.SetReceiverDataChB(Doubles(5, 2));
        first(m_BBIQ, args);
        Assert.Equal(Doubles(1, 2), m_Received.Single().ReceiverDataChA.Take(2));
        Assert.Equal(Doubles(5, 2), m_Received.Single().ReceiverDataChB.Take(2));
    }

    [Fact]
    public void RemoteEventWithoutReceiverDataIsForwardedAtOnce()
    {
        ICompleteEventArgs args = AcquireOnce(EventShim1.Create(Handler), null, null, 4);

        Assert.Null(args.ReceiverDataChA);
        Assert.Null(args.ReceiverDataChBFloat);
    }

    [Fact]
    public void LocalSenderIsForwardedWithTheArraysGiven()
    {
        // The sender is a plain object, not a proxy, so the test expects the same sender, args and
        // array to be handed on unchanged.
        object sender = new object();
        double[] chA = Doubles(1, 4);
        CompleteEventArgs given = new CompleteEventArgs();
        given.SetReceiverDataChA(chA);

        EventShim1.Create(Handler)(sender, given);

        Assert.Same(sender, m_Senders.Single());
        Assert.Same(given, m_Received.Single());
        Assert.Same(chA, given.ReceiverDataChA);
    }

    [Fact]
    public void SlotsKeepTheirOwnResultArraysAndGrowThemWhenNeeded()
    {
        // Slot 1 takes 4 elements, then 2, then 8, while slot 2 takes 4. The asserts expect each
        // slot to keep its own array, reuse it when the data fits, and replace it when 8 elements
        // outgrow 4.
        double[] first = AcquireOnce(EventShim1.Create(Handler, 1), Doubles(1, 4), Doubles(5, 4), 4).ReceiverDataChA;
        double[] other = AcquireOnce(EventShim1.Create(Handler, 2), Doubles(1, 4), Doubles(5, 4), 4).ReceiverDataChA;
        double[] again = AcquireOnce(EventShim1.Create(Handler, 1), Doubles(1, 2), Doubles(5, 2), 4).ReceiverDataChA;
        double[] longer = AcquireOnce(EventShim1.Create(Handler, 1), Doubles(1, 8), Doubles(9, 8), 8).ReceiverDataChA;

        Assert.NotSame(first, other);
        Assert.Same(first, again);
        Assert.NotSame(first, longer);
        Assert.Equal(Doubles(1, 8), longer);
    }

    [Fact]
    public void ProbeSetupShimHandsOnTheRemoteOutputs()
    {
        ProbeSetupAlgorithm probe = (ProbeSetupAlgorithm)m_Instrument.CreateInstanceAndUnwrap(
            typeof(ProbeSetupAlgorithm).Assembly.FullName, typeof(ProbeSetupAlgorithm).FullName);
        object outputs = null;
        probe.AddCompleteEventHandler(ProbeSetupShim.Create((s, o) => { m_Senders.Add(s); outputs = o; }), Guid.NewGuid());

        probe.Complete(new[] { 1.5, 2.5 });

        Assert.True(RemotingServices.IsTransparentProxy(m_Senders.Single()));
        Assert.Equal(new[] { 1.5, 2.5 }, outputs);
    }
}
