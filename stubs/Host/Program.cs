/*
 * Stand-in for the host application: makes the Integrator with the parameter server, creates the
 * fishing gear manager, takes it through its life cycle and feeds it lines from standard input or
 * from the file named as the argument:
 *   $PSIMP,F1,... and $PSIMP,D1,...   sentences, handed to the manager as the receiver's telegrams
 *   set <path> <value>                writes a parameter as a client form does
 *   get <path>                        prints a parameter
 *   simulate <level> <seconds>        sets the simulation level and lets it run that long
 * Blank lines and lines starting with # are skipped. At the end of its input it stops the manager.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Lornevia.Framework.Base;
using Lornevia.Framework.Parameter.Interop;

namespace Lornevia.EquipmentManagement.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;

            ParameterServer parameterServer = new ParameterServer();
            Integrator integrator = new Integrator();
            integrator.AddService(typeof(IParameterServerDN), parameterServer);

            FishingGearMgr manager = new FishingGearMgr();
            if (!manager.LoadConfiguration(null) || !manager.AcquireServices(integrator) || !manager.Start())
            {
                Console.WriteLine("The fishing gear manager did not start");
                return 1;
            }

            manager.NmeaOutput = Console.Out;
            manager.SensorValuesChanged += (sender, changed) => Console.WriteLine(
                changed.SensorName + " " + changed.SensorValueName + " = " + changed.SensorValue.ToString("0.0##", CultureInfo.InvariantCulture) + " (quality " + changed.Quality + ")");

            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length > 0 && !line.StartsWith("#"))
                {
                    Execute(line, manager, parameterServer);
                }
            }

            manager.Stop();
            manager.ReleaseServices();
            return 0;
        }

        private static void Execute(string line, FishingGearMgr manager, IParameterServerDN parameterServer)
        {
            string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (line.StartsWith("$"))
            {
                object telegram;
                try
                {
                    telegram = PIReceiver.ToTelegram(line);
                }
                catch (FormatException e)
                {
                    Console.WriteLine("Rejected " + line + ": " + e.Message);
                    return;
                }

                manager.DataReceived(ref telegram, 0);
            }
            else if (words[0] == "set" && words.Length == 3)
            {
                int error;
                int cookie;
                parameterServer.SetParameter_r("Local/" + words[1], words[2], null, out error, out cookie);
                if (error != ParameterServer.NoError)
                {
                    Console.WriteLine("Not set: " + line + " (error " + error + ")");
                }
            }
            else if (words[0] == "get" && words.Length == 2)
            {
                ValuePrinter printer = new ValuePrinter(words[1]);
                int cookie = 0;
                int error = 0;
                parameterServer.GetParameter_r("Local/" + words[1], printer, ref cookie, ref error);
                parameterServer.Unsubscribe(cookie);
                if (error != ParameterServer.NoError)
                {
                    Console.WriteLine("No parameter " + words[1]);
                }
            }
            else if (words[0] == "simulate" && words.Length == 3)
            {
                manager.SimulationLevel = (PISimulationType)Enum.Parse(typeof(PISimulationType), words[1]);
                Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[2], CultureInfo.InvariantCulture)));
            }
            else
            {
                Console.WriteLine("Unknown command: " + line);
            }
        }

        /// <summary>Prints the value it is given when it subscribes.</summary>
        private class ValuePrinter : IParameterSubscriber2
        {
            private readonly string path;

            public ValuePrinter(string path)
            {
                this.path = path;
            }

            public void NotifyValueChanged(int lCookie, object vPar, ulong dwlTime, object pIUnkParam)
            {
                IEnumerable values = vPar as IEnumerable;
                Console.WriteLine(path + " = " + (values != null && !(vPar is string) ? string.Join(",", values.Cast<object>()) : Convert.ToString(vPar, CultureInfo.InvariantCulture)));
            }

            public void NotifyAttributeChanged(int lCookie, string bstrAttribName, object vAttribValue, object pIUnkParam)
            {
            }
        }
    }
}
