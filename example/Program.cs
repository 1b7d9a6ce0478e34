using System;
using System.Linq;
using Agilent.SAPhysics.BBIQ;
using InstrumentStandIn;
using ProbeSetup = Agilent.SAPhysics.ProbeSetup;

namespace Example
{
    /// <summary>
    /// Runs the shims against the instrument's stand-in in a second AppDomain; the handlers stay in
    /// this domain, so the stand-in calls them back through remoting.
    /// </summary>
    public class Program : MarshalByRefObject
    {
        static int Main(string[] arguments)
        {
            if (arguments.Length == 0)
            {
                Console.WriteLine("usage: dotnet run --project example -- CHUNK VALUE...");
                return 1;
            }
            int chunkLength = int.Parse(arguments[0]);
            double[] values = arguments.Skip(1).Select(double.Parse).ToArray();
            double[] chA = null;
            double[] chB = null;
            if (values.Length > 0)
            {
                chA = values.Take(values.Length / 2).ToArray();
                chB = values.Skip(values.Length / 2).ToArray();
            }

            AppDomain instrument = AppDomain.CreateDomain("instrument");
            BBIQAlgorithm bbiq = (BBIQAlgorithm)instrument.CreateInstanceAndUnwrap(
                typeof(BBIQAlgorithm).Assembly.FullName, typeof(BBIQAlgorithm).FullName);
            ProbeSetupAlgorithm probeSetup = (ProbeSetupAlgorithm)instrument.CreateInstanceAndUnwrap(
                typeof(ProbeSetupAlgorithm).Assembly.FullName, typeof(ProbeSetupAlgorithm).FullName);

            Program client = new Program();
            CompleteEventHandler completeShim = EventShim1.Create(client.OnComplete);
            WaitForTriggerEventHandler waitForTrigger = client.OnWaitForTrigger;
            EventHandler triggered = client.OnTriggered;
            ProbeSetup.CompleteEventHandler probeSetupShim = ProbeSetup.EventShim1.Create(client.OnProbeSetupComplete);
            Guid completeGuid = Guid.NewGuid();
            Guid waitForTriggerGuid = Guid.NewGuid();
            Guid triggeredGuid = Guid.NewGuid();
            Guid probeSetupGuid = Guid.NewGuid();
            bbiq.AddCompleteEventHandler(completeShim, completeGuid);
            bbiq.AddWaitForTriggerEventHandler(waitForTrigger, waitForTriggerGuid);
            bbiq.AddTriggeredEventHandler(triggered, triggeredGuid);
            probeSetup.AddCompleteEventHandler(probeSetupShim, probeSetupGuid);

            bbiq.Acquire(chA, chB, chunkLength);
            // The conversion to float keeps a null channel null and makes OnComplete take its
            // float branch.
            bbiq.Acquire(chA == null ? null : chA.Select(v => (float)v).ToArray(),
                chB == null ? null : chB.Select(v => (float)v).ToArray(), chunkLength);
            probeSetup.Complete(values);

            bbiq.RemoveCompleteEventHandler(completeShim, completeGuid);
            bbiq.RemoveWaitForTriggerEventHandler(waitForTrigger, waitForTriggerGuid);
            bbiq.RemoveTriggeredEventHandler(triggered, triggeredGuid);
            probeSetup.RemoveCompleteEventHandler(probeSetupShim, probeSetupGuid);
            AppDomain.Unload(instrument);
            return 0;
        }

        public void OnWaitForTrigger(object sender, EventArgs e)
        {
            Console.WriteLine("waiting for trigger");
        }

        public void OnTriggered(object sender, EventArgs e)
        {
            Console.WriteLine("triggered");
        }

        public void OnComplete(object sender, Object outputs)
        {
            // Double data is tested first, so an event that carries both kinds prints only the
            // doubles.
            ICompleteEventArgs args = (ICompleteEventArgs)outputs;
            if (args.ReceiverDataChA != null)
            {
                Print("double", args.ReceiverDataChA, args.ReceiverDataChB, args.AcquisitionPoints);
            }
            else if (args.ReceiverDataChAFloat != null)
            {
                Print("float", args.ReceiverDataChAFloat, args.ReceiverDataChBFloat, args.AcquisitionPoints);
            }
            else
            {
                Console.WriteLine("complete: the event came without receiver data");
            }
        }

        public void OnProbeSetupComplete(object sender, Object outputs)
        {
            Console.WriteLine("probe-setup outputs: " + string.Join(" ", (double[])outputs));
        }

        // A result array is reused and may be longer than this acquisition.
        static void Print<T>(string kind, T[] chA, T[] chB, int[] acquisitionPoints)
        {
            // A point is two elements: 10 values per channel give 5 points and Take(10). An odd
            // count of 5 gives 2 points, so only 4 are printed.
            Console.WriteLine(kind + " channel A: " + string.Join(" ", chA.Take(acquisitionPoints[0] * 2)));
            Console.WriteLine(kind + " channel B: " + string.Join(" ", chB.Take(acquisitionPoints[1] * 2)));
        }
    }
}
