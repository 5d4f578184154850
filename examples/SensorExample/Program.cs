/*
 * Reads the command line, exits early with 2 on too few arguments or an unsupported model and
 * link, and exits with 1 when no device is picked, the connection fails or acquisition will not
 * start. Otherwise it runs in a fixed order: search for devices, close the search, connect, apply
 * the extra arguments, set the frequency of each acquirable type, then start. Once a second for
 * the given number of seconds it prints the newest sample of each type. It then stops, prints the
 * sample counts and disconnects, returning 0.
 */
using System;
using System.IO;
using System.Threading;
using EvroLin;

namespace SensorExample
{
    /// <summary>
    /// Console start of EvroLin: looks for sensors of one model on one communication system,
    /// connects one, sets a frequency, acquires into a DataStorage for some seconds and prints what
    /// arrives per data type.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Indexes into this array are also indexes into the printed counters, so the two must keep
        /// the same order.
        /// </summary>
        static readonly Type[] DataTypes =
        {
            typeof(QuaternionData), typeof(LocalAccelerometerData), typeof(LocalGyroscopeData),
            typeof(LocalMagnetometerData), typeof(BarometerData), typeof(TemperatureData),
            typeof(HumidityData), typeof(BatteryData), typeof(RssiData), typeof(EMGData),
            typeof(FSWData), typeof(AnalogueInput8Data), typeof(GPSData),
            typeof(LocalRawAccelerometerData), typeof(LocalRawGyroscopeData),
            typeof(LocalRawMagnetometerData), typeof(RawTemperatureData)
        };

        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: SensorExample <model> <comms> [configFolder] [sensorID|-] [seconds] [frequencyHz] [Property=value|Property?|calibrate=Type ...]");
                Console.WriteLine("  models: " + string.Join(", ", Enum.GetNames(typeof(Sensor.SensorModel))));
                Console.WriteLine("  comms:  " + string.Join(", ", Enum.GetNames(typeof(ConnectionInfo.CommunicationSystem))));
                return 2;
            }
            // Names match without regard to case; an unknown name makes Enum.Parse throw, and
            // nothing here catches it.
            Sensor.SensorModel model = (Sensor.SensorModel)Enum.Parse(typeof(Sensor.SensorModel), args[0], true);
            ConnectionInfo.CommunicationSystem comms = (ConnectionInfo.CommunicationSystem)Enum.Parse(typeof(ConnectionInfo.CommunicationSystem), args[1], true);
            string configFolder = args.Length > 2 ? args[2] : AppDomain.CurrentDomain.BaseDirectory;
            // A "-" in this place lets seconds and frequency be given while still taking the first
            // device found.
            string sensorID = args.Length > 3 && args[3] != "-" ? args[3] : null;
            int seconds = args.Length > 4 ? int.Parse(args[4]) : 3;
            // The invariant culture makes "12.5" read the same in every locale; without a
            // frequency argument the model's own value from GetFrequency is used.
            double frequency = args.Length > 5 ? double.Parse(args[5], System.Globalization.CultureInfo.InvariantCulture) : Sensor.GetFrequency(model, 0);

            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(configFolder);
            OBRILOR_Settings.ShowConsoleMessages(true);

            if (!SensorDiscoverer.IsCommunicationSupported(model, comms))
            {
                Console.WriteLine(model + " cannot be reached over " + comms);
                return 2;
            }

            SensorDiscoverer discoverer = new SensorDiscoverer();
            int found = discoverer.LookForDevices(model, comms, 2000, configFolder);
            Console.WriteLine("Found " + found + " device(s) of " + model + " over " + comms);
            for (int i = 0; i < found; ++i)
            {
                ConnectionInfo ci = discoverer.GetConnectionInfo(i);
                Console.WriteLine("  [" + i + "] " + ci.GetStringID() + " (" + ci.GetFriendlyNameOfDevice() + ")");
            }
            // A given ID takes precedence over the list; with no ID and nothing found, info stays
            // null and the run ends with 1.
            ConnectionInfo info = sensorID != null ? discoverer.GetConnectionInfo(sensorID) : (found > 0 ? discoverer.GetConnectionInfo(0) : null);
            discoverer.QuitSearch();
            if (info == null)
            {
                Console.WriteLine(sensorID != null ? "No device named " + sensorID : "No device found");
                return 1;
            }

            Sensor sensor = Sensor.CreateSensor(model);
            if (!sensor.Connect(info))
            {
                Console.WriteLine("Could not connect to " + info.GetStringID());
                return 1;
            }
            string name, serial, firmware;
            sensor.GetProperty(Sensor.SensorProperties.FriendlyName, out name);
            sensor.GetProperty(Sensor.SensorProperties.SerialNumber, out serial);
            sensor.GetProperty(Sensor.SensorProperties.FirmwareVersion, out firmware);
            Console.WriteLine("Connected to " + info.GetStringID() + ": name " + name + ", serial " + serial + ", firmware " + firmware);

            sensor.RegisterEventHandler((sender, e) => Console.WriteLine("Event: " + e.EventID));
            // Arguments from the seventh on are applied after connecting but before the
            // frequencies are set and acquisition starts, so settings made here are in force for
            // the whole acquisition.
            for (int a = 6; a < args.Length; ++a)
                Apply(sensor, args[a]);

            foreach (Type type in DataTypes)
            {
                if (!sensor.CanAcquire(type))
                    continue;
                // The sensor returns the frequency it actually applied, which is printed beside
                // the requested one because the two can differ.
                double applied = sensor.SetAcquisitionFreq(type, frequency);
                Console.WriteLine("  " + type.Name + ": asked " + frequency + " Hz, set " + applied + " Hz");
            }

            DataStorage storage = new DataStorage(seconds + 1);
            if (!sensor.StartAcquisition(storage))
            {
                Console.WriteLine("Could not start the acquisition");
                sensor.Disconnect();
                return 1;
            }

            // Holds, per type, how many samples have been reported so far. Example: a last index
            // of 199 after the first second with printed at 0 gives 200 new; a last index of 399 a
            // second later gives 200 more.
            int[] printed = new int[DataTypes.Length];
            for (int s = 1; s <= seconds; ++s)
            {
                Thread.Sleep(1000);
                Console.WriteLine("-- " + s + " s");
                for (int t = 0; t < DataTypes.Length; ++t)
                {
                    // Types that are absent or still empty are skipped, and their counters stay as
                    // they were.
                    if (!storage.HasType(DataTypes[t]) || !storage.HasData(DataTypes[t]))
                        continue;
                    int last = storage.GetLastDataIndex(DataTypes[t]);
                    SensorData data = SensorData.CreateNewObjectOfType(DataTypes[t]);
                    // Only the newest sample is fetched, so the line shows a count and one value
                    // rather than every sample.
                    storage.GetData(last, data);
                    Console.WriteLine("  " + DataTypes[t].Name + ": " + (last + 1 - printed[t]) + " new, last " + data);
                    printed[t] = last + 1;
                }
            }

            sensor.StopAcquisition();
            Console.WriteLine("Stopped; data from every type: " + storage.HasDataFromEachType());
            for (int t = 0; t < DataTypes.Length; ++t)
            {
                if (storage.HasType(DataTypes[t]))
                    Console.WriteLine("  " + DataTypes[t].Name + ": " + (storage.GetLastDataIndex(DataTypes[t]) + 1) + " samples");
            }
            sensor.Disconnect();
            Console.WriteLine("Disconnected");
            return 0;
        }

        /// <summary>
        /// Property=value sets a property (bool, int, double or text, as the value reads),
        /// Property? prints it, calibrate=Type runs that calibration.
        /// </summary>
        static void Apply(Sensor sensor, string arg)
        {
            // A limit of two parts keeps any further '=' in the value: "Name=a=b" splits into
            // "Name" and "a=b".
            string[] parts = arg.Split(new[] { '=' }, 2);
            bool b; int i; double d; string text;
            if (parts[0] == "calibrate")
            {
                Sensor.CalibrationType type = (Sensor.CalibrationType)Enum.Parse(typeof(Sensor.CalibrationType), parts[1], true);
                Console.WriteLine("Calibrate " + type + ": " + sensor.Calibrate(type));
                return;
            }
            // Removing the trailing '?' makes "Name?" and "Name" the same property; either way,
            // without '=' the property is read, not set.
            Sensor.SensorProperties property = (Sensor.SensorProperties)Enum.Parse(typeof(Sensor.SensorProperties), parts[0].TrimEnd('?'), true);
            if (parts.Length == 1)
            {
                // The getters are tried as int, then bool, then text, and the first one that
                // succeeds is printed; double is never tried when reading.
                if (sensor.GetProperty(property, out i)) Console.WriteLine(property + " = " + i);
                else if (sensor.GetProperty(property, out b)) Console.WriteLine(property + " = " + b);
                else if (sensor.GetProperty(property, out text)) Console.WriteLine(property + " = " + text);
                else Console.WriteLine(property + ": not readable");
                return;
            }
            // Parsing goes from the narrowest type to text: "true" sets a bool, "5" an int, "2.5"
            // a double, and anything else is passed as text.
            bool done = bool.TryParse(parts[1], out b) ? sensor.SetProperty(property, b)
                : int.TryParse(parts[1], out i) ? sensor.SetProperty(property, i)
                : double.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) ? sensor.SetProperty(property, d)
                : sensor.SetProperty(property, parts[1]);
            Console.WriteLine("Set " + property + " = " + parts[1] + ": " + done);
        }
    }
}
