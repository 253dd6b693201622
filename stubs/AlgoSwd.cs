/*
 * Stand-in for the host programming system's driver framework, which can't be had here: the base
 * class of the SWD algos with the description, connection, job and operation lists that the host
 * reads and sets, the ARM SWD (ADIv5 / ARMv6-M) constants, and the MicroBlaze design types.
 */
using System.Collections.ObjectModel;
using AlgoBase;
using AlgoPhy;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Viper.DriverBase.Driver;

namespace AlgoSwd
{
    public abstract class AlgoSwd
    {
        public string Name { get; set; }
        public string DriverFeature { get; set; }
        public string Keywords { get; set; }
        public uint AlgoTypeVersion { get; set; }
        public int Version { get; set; }
        public uint AlgoFlavor { get; set; }
        public DeviceManufacturer Manufacturer { get; set; }
        public VoltageLevels IoVoltageLevels { get; set; }
        public int DeviceId { get; set; }
        public string MemorySize { get; set; }
        public string DeviceMenuName { get; set; }
        public string PartNamesString { get; set; }
        public string DevicePackage { get; set; }
        public string AdapterListString { get; set; }
        public int NumUserPages { get; set; }
        public uint DriverId { get; set; }
        public string[] PinResourceFilter { get; set; }
        public AlgoVersioning AlgoVersioning { get; set; }
        public string FootNotes { get; set; }

        public List<string> AdapterIds { get; set; }
        public List<string> PartNames { get; set; }

        /// <summary>The programmer connection that the host hands in before Init().</summary>
        public IAlgoFpgaApi FpgaApi { get; set; }
        public VhdlMB3_V03Api FpgaApiMb3V03 { get; set; }
        public int DutId { get; set; }

        public AlgoJobProcesses JobProcessEnum { get; set; }
        public JobBceProcessEraseBlankCheck JobBceProcessEnum { get; set; }

        public List<IMemoryRegion> MemoryRegions { get; } = new List<IMemoryRegion>();
        public List<IRun> PreRegionOperations { get; } = new List<IRun>();
        public List<IRun> PostRegionOperations { get; } = new List<IRun>();
        public List<IRun> PreRegionOperationsSet2 { get; } = new List<IRun>();
        public List<IRun> PostRegionOperationsSet2 { get; } = new List<IRun>();
        public IRun PowerUp { get; set; }
        public IRun PowerDown { get; set; }
        public IRun EraseOperation { get; set; }

        public abstract void Init();

        public abstract bool Validate(ref Collection<DriverValidationError> errors);

        public abstract string CollectDeviceInfo();

        /// <summary>Device id, algo version, type version and flavor in one number, one field each.</summary>
        protected uint CalculateDriverId(int deviceId, int version, uint typeVersion, uint flavor)
        {
            return ((uint)deviceId << 16) | (((uint)version & 0xFF) << 8) | ((typeVersion & 0xF) << 4) | (flavor & 0xF);
        }

        protected List<string> CreateAdapterListFromAdapterString(string adapters) => SplitList(adapters);

        protected List<string> CreatePartNamesListFromPartNamesString(string partNames) => SplitList(partNames);

        private static List<string> SplitList(string text) =>
            text.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

        /// <summary>Validates the enabled operations of the lists; they report problems into errors.</summary>
        protected bool ValidateOperations(ref Collection<DriverValidationError> errors, params List<IRun>[] lists)
        {
            foreach (var operation in lists.SelectMany(list => list).Where(operation => operation.Enabled))
                operation.Validate(errors);

            return errors.Count == 0;
        }
    }

    [Serializable]
    public class SwdParameters
    {
        public int DutId;
        public uint ApSelectInitVal;
        public uint ApCswInitValue;
        public uint NvicBaseAddress;
        public uint DwtBaseAddress;
        public uint FlashStartAddress;
        public int JobProcess;
    }

    /// <summary>SWD request packets: start, APnDP, RnW, A[3:2], parity, stop, park.</summary>
    public static class SwdCommand
    {
        public const uint SWD_DP_IDCODE_RD = 0xA5;
        public const uint SWD_DP_CTRLSTAT_RD = 0x8D;
        public const uint SWD_DP_CTRLSTAT_WR = 0xA9;
        public const uint SWD_DP_SELECT_WR = 0xB1;
        public const uint SWD_DP_RDBUFF_RD = 0xBD;
        public const uint SWD_AP_CSW_WR = 0xA3;
        public const uint SWD_AP_IDR_RD = 0x9F;
    }

    public static class SwdRegisterBits
    {
        public const uint SWD_DP_CTRLSTAT_ORUNDETECT = 1u << 0;
        public const uint SWD_DP_CTRLSTAT_CDBGPWRUPREQ = 1u << 28;
        public const uint SWD_DP_CTRLSTAT_CSYSPWRUPREQ = 1u << 30;
        public const uint SWD_DP_CTRLSTAT_CSYSDBGPWRUP_MSK = (1u << 31) | (1u << 29);
        public const uint SWD_AP_CSW_32BIT = 0x2;
        public const uint DEMCR_VC_CORERESET = 1u << 0;
        public const uint DHCSR_C_DEBUGEN = 1u << 0;
        public const uint DHCSR_C_HALT = 1u << 1;
        public const uint AIRCR_SYSRESETREQ = 1u << 2;
    }

    /// <summary>Offsets of the system control registers from the SCB base 0xE000ED00.</summary>
    public static class SwdAddressOffset
    {
        public const uint CPUID_ADDR_OFFSET = 0x00;
        public const uint AIRCR_ADDR_OFFSET = 0x0C;
        public const uint DHCSR_ADDR_OFFSET = 0xF0;
        public const uint DEMCR_ADDR_OFFSET = 0xFC;
    }
}

namespace AlgoBase
{
    /// <summary>The programmer connection that the host hands to an algo.</summary>
    public interface IAlgoFpgaApi
    {
    }

    /// <summary>A MicroBlaze design: the program that the programmer's MicroBlaze runs.</summary>
    public interface IMicroBlaze
    {
        byte[] GetByteCode();
    }

    public static class MicroBlazeHandler
    {
        public static void LoadByteCode(IMicroBlaze design, VhdlMB3_V03Api api) => api.LoadByteCode(design.GetByteCode());
    }

    public enum MBControlE
    {
        MBCtrl_ResetMB,
    }
}
