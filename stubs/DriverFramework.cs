/*
 * Stand-in for the host programming system's driver framework, which loads the algos and can't be
 * had here: the interfaces, attributes, job values, memory region, operation queue types, logger
 * and exception that the algos use, with only the members that they call.
 */
using System.Collections.ObjectModel;
using DataIO.Viper.AlgoFrameworkEnhanced;

namespace DataIO.Viper.DriverInterface.Driver
{
    public interface IDriverPerformance
    {
        double EraseTime { get; set; }
        double BlankCheckTime { get; set; }
        double ProgrammingTime { get; set; }
        double VerifyTime { get; set; }
        double OverheadTime { get; set; }
    }

    [Flags]
    public enum ConfigurationAccess
    {
        ReadOnly = 1,
        Writeable = 2,
        Permanent = 4,
        ReadWrite = ReadOnly | Writeable,
        ReadWriteAll = ReadWrite | Permanent,
    }

    public enum ConfigurationPresentation
    {
        Hexadecimal,
        Hex = Hexadecimal,
    }

    public enum Condition
    {
        IsEqualToValue,
    }

    /// <summary>Marks a setting that the host shows to the operator.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigurableAttribute : Attribute
    {
        public ConfigurableAttribute(ConfigurationAccess access)
        {
        }

        public ConfigurableAttribute(string name, ConfigurationAccess access, string description)
        {
        }

        public ConfigurableAttribute(string name, ConfigurationAccess access, string description, ConfigurationPresentation presentation)
        {
        }
    }

    /// <summary>Shows a setting only while another setting meets the condition.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DependentConfigurableAttribute : Attribute
    {
        public DependentConfigurableAttribute(string setting, Condition condition, object value)
        {
        }
    }

    /// <summary>Marks a property that holds a memory region of the device.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MemoryRegionAttribute : Attribute
    {
        public MemoryRegionAttribute(string description)
        {
        }
    }

    public class DeviceManufacturer
    {
        public DeviceManufacturer(string name, string code, int id)
        {
            Name = name;
            Code = code;
            Id = id;
        }

        public string Name { get; }
        public string Code { get; }
        public int Id { get; }
    }

    public enum VoltageLevels
    {
        ThreeV3,
    }

    public class DriverValidationError
    {
    }

    /// <summary>The job that the operator picked: program, verify, or the plugin's internal verify.</summary>
    public enum AlgoJobProcesses
    {
        JobSetTarget = 0,
        JobReadTarget = 1,
        JobReportAlgoStatus = 255,
    }

    /// <summary>The erase / blank check mode of a job; 3 is erase followed by blank check.</summary>
    public enum JobBceProcessEraseBlankCheck
    {
        Erase_BlankCheck_UserTest = 3,
    }

    public interface IOperation
    {
        bool Enabled { get; set; }
        string Name { get; }
        bool ModifiesDevice { get; }
        bool Validate(Collection<DriverValidationError> errors);
    }

    public interface IRun : IOperation
    {
        void Run();
    }

    public interface IMemoryRegion
    {
    }

    /// <summary>The data of one or more slices of a memory region, as the host hands it to an operation.</summary>
    public interface IMultiSlice
    {
        long Length { get; }
        long NumberOfSlices { get; }
        long SliceOffset { get; }
        byte[] Data { get; }
    }

    public interface ISliceOperationV3 : IOperation
    {
        long SliceSize { get; }
        void BeginRange(IMemoryRegion region, long startSliceIndex);
        void EndRange(int[] rangeCrcs);
    }

    /// <summary>An operation that takes the host's data: it starts with BeginWrite, the data goes to the programmer, then EndWrite.</summary>
    public interface IConsumeDataV3 : ISliceOperationV3
    {
        void BeginWrite(IMultiSlice slice);
        void EndWrite(IMultiSlice slice);
    }

    /// <summary>An operation that fills the host's slice with data from the device.</summary>
    public interface IProduceDataV3 : ISliceOperationV3
    {
        void Read(IMultiSlice dataSlice);
    }
}

namespace DataIO.Viper.DriverBase.Driver
{
    using DataIO.Viper.DriverInterface.Driver;

    public class AlgoVersioning
    {
        public AlgoVersioning(string interfaceVersion) => InterfaceVersion = interfaceVersion;

        public string InterfaceVersion { get; }
    }

    public class MemoryRegionV4 : IMemoryRegion
    {
        public MemoryRegionV4(string name, long size, int dataWidth, int addressShift, byte blankValue, long pageSize,
            bool readOnly, uint startAddress, IDictionary<string, string> features)
        {
            Name = name;
            Size = size;
            StartAddress = startAddress;
        }

        public string Name { get; }
        public long Size { get; }
        public uint StartAddress { get; }
        public List<IOperation> Operations { get; } = new List<IOperation>();
        public List<IRepeatDataV3> BlankCheckOperation { get; } = new List<IRepeatDataV3>();
    }
}

namespace DataIO.Viper.AlgoFrameworkEnhanced
{
    using DataIO.Viper.DriverInterface.Driver;

    /// <summary>A consuming operation whose data is RepeatData, repeated over the whole range.</summary>
    public interface IRepeatDataV3 : IConsumeDataV3
    {
        long RepeatLength { get; set; }
        byte[] RepeatData { get; set; }
    }

    public enum ExecutionFlowType
    {
        Normal,
        Plugin,
    }

    public enum DriverOperationType
    {
        PreRegion,
        Erase,
        BlockBlankCheck,
        BlockWrite,
        BlockVerify,
        RegionCheckProtocol,
    }

    /// <summary>One step of a job: an operation to run, or a block operation over the regions named.</summary>
    public class DriverOperation
    {
        public DriverOperation(DriverOperationType type, IRun operation, int[] regions)
        {
            Type = type;
            Operation = operation;
            Regions = regions;
        }

        public DriverOperationType Type { get; }
        public IRun Operation { get; }
        public int[] Regions { get; }
    }

    public interface IDriverOperationQueue
    {
        Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions);
    }
}

namespace DataIO.Logger
{
    public class DAIOLogger
    {
        public void Info(string format, params object[] args) => Console.WriteLine(Format(format, args));

        public void Error(string format, params object[] args) => Console.WriteLine(Format(format, args));

        // A message without arguments is written as it is, so braces in it need no escaping.
        private static string Format(string format, object[] args) => args.Length == 0 ? format : string.Format(format, args);
    }

    public static class DAIOLogManager
    {
        public static DAIOLogger GetCurrentClassLogger() => new DAIOLogger();
    }
}

namespace ViperExceptions
{
    public enum ErrorCodes
    {
        InvalidParameters,
        InitializationFailed,
        SwdConnectionError,
        IdCheckFailed,
        UnlockFlashError,
        EraseFlashError,
        BlankCheckFailed,
        ProgramFailed,
        ReadError,
        VerifyError,
        VerifyFailed,
        NvmSelectionError,
    }

    public class ViperException : Exception
    {
        public ViperException(ErrorCodes errorCode, string message) : base(message) => ErrorCode = errorCode;

        public ErrorCodes ErrorCode { get; }
    }
}
