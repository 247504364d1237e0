// Stand-in for the Octane SDK and a reader with one simulated tag: the reader settings that the
// program sets.
using System.Collections.Generic;

namespace Impinj.OctaneSdk
{
    /// <summary>
    /// In this stub ReaderMode, SearchMode and ReportMode each hold one member, where the Octane
    /// SDK's enums offer several modes.
    /// </summary>
    public enum ReaderMode
    {
        AutoSetDenseReader
    }

    public enum SearchMode
    {
        DualTarget
    }

    public enum ReportMode
    {
        Individual
    }

    public class Settings
    {
        public ReaderMode ReaderMode { get; set; }
        public SearchMode SearchMode { get; set; }
        public ushort Session { get; set; }
        public ReportConfig Report { get; } = new ReportConfig();
        public AntennaConfigGroup Antennas { get; } = new AntennaConfigGroup();
    }

    public class ReportConfig
    {
        public ReportMode Mode { get; set; }
        public bool IncludeFastId { get; set; }
        public bool IncludePcBits { get; set; }
    }

    public class AntennaConfig
    {
        public ushort PortNumber { get; set; }
        public bool IsEnabled { get; set; } = true;
        public double TxPowerInDbm { get; set; }
        public double RxSensitivityInDbm { get; set; }
    }

    /// <summary>
    /// Antennas 1 to 4, all enabled at start.
    /// </summary>
    public class AntennaConfigGroup
    {
        private readonly List<AntennaConfig> antennas = new List<AntennaConfig>();

        public AntennaConfigGroup()
        {
            for (ushort port = 1; port <= 4; port++)
            {
                antennas.Add(new AntennaConfig { PortNumber = port });
            }
        }

        public void DisableAll()
        {
            antennas.ForEach(antenna => antenna.IsEnabled = false);
        }

        public AntennaConfig GetAntenna(ushort portNumber)
        {
            return antennas.Find(antenna => antenna.PortNumber == portNumber);
        }

        internal bool AnyEnabled()
        {
            return antennas.Exists(antenna => antenna.IsEnabled);
        }
    }
}
