/*
 * Does the host programming system's part, on the stand-ins of stubs/: creates an algo, connects it
 * to a simulated programmer with its chip, initialises it, sets a job, builds the job's operation
 * queue and runs it.
 */
using System.Collections.ObjectModel;
using System.IO.Hashing;
using AlgoPhy;
using AlgoTalnorioAtSamC20;
using AlgoTalnorioAtSamC20.AlgoAtSamD20;
using AlgoTalnorioAtSamC20.AlgoAtSamDx1;
using AlgoTalnorioAtSamC20.AlgoAtSamR21;
using DataIO.Viper.AlgoFrameworkEnhanced;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;

public class Host
{
    public Host(string device)
    {
        Algo = device.ToUpperInvariant() switch
        {
            "C20" => new AlgoAtSamC20(),
            "D20" => new AlgoAtSamD20(),
            "DX1" => new AlgoAtSamDx1(),
            "R21" => new AlgoAtSamR21(),
            _ => throw new ArgumentException($"Unknown device {device}: C20, D20, Dx1 or R21"),
        };
        AlgoBce = Algo.JobBceProcessEnum;

        var chip = new SimulatedAtSamChip(Algo.NumUserPages * 1024L)
        {
            Did = Algo.DsuDid,
            UserRow1 = Algo.UserRow1,
            UserRow2 = Algo.UserRow2,
        };
        Api = new VhdlMB3_V03Api(chip);
        Algo.FpgaApi = Api;
        Algo.DutId = 1;
        Algo.Init();

        var errors = new Collection<DriverValidationError>();
        if (!Algo.Validate(ref errors))
            throw new InvalidOperationException($"{Algo.Name} did not validate");
    }

    public AlgoAtSamC20 Algo { get; }
    public VhdlMB3_V03Api Api { get; }
    public SimulatedAtSamChip Chip => Api.Chip;
    /// <summary>The BCE mode that the algo set for itself.</summary>
    public JobBceProcessEraseBlankCheck AlgoBce { get; }
    public MemoryRegionV4 Region => (MemoryRegionV4)Algo.MemoryRegions[0];

    public string Description =>
        $"{Algo.Name} | part {string.Join(",", Algo.PartNames)} | package {Algo.DevicePackage} | adapters {string.Join(",", Algo.AdapterIds)}" +
        $" | {Algo.Manufacturer.Name} | driver id 0x{Algo.DriverId:X8}";

    /// <summary>Puts the 16-byte serial number into the chip's words at the addresses that the algo reads.</summary>
    public void SetSerialNumber(byte[] serial)
    {
        var p = Algo.AtSamC20Parameters;
        uint[] addresses = { p.SerialNumberAddress1, p.SerialNumberAddress2, p.SerialNumberAddress3, p.SerialNumberAddress4 };
        for (int i = 0; i < 4; i++)
            Chip.Words[addresses[i]] = BitConverter.ToUInt32(serial, 4 * i);
    }

    /// <summary>The file's bytes padded with 0xFF to the region's size.</summary>
    public byte[] Pad(byte[] file)
    {
        var data = Enumerable.Repeat((byte)0xFF, (int)Region.Size).ToArray();
        file.CopyTo(data, 0);
        return data;
    }

    /// <summary>Sets the job, builds its operation queue and runs it between power up and power down; reads the whole region last when asked.</summary>
    public byte[] Run(AlgoJobProcesses process, JobBceProcessEraseBlankCheck bce, ExecutionFlowType flow, int[] regions, byte[] data = null, bool read = false)
    {
        Algo.JobProcessEnum = process;
        Algo.JobBceProcessEnum = bce;
        var queue = Algo.ConstructOperationQueue(flow, regions);

        Algo.PowerUp.Run();
        try
        {
            foreach (var operation in queue)
                Run(operation, data);
            return read ? ReadRegion() : null;
        }
        finally
        {
            Algo.PowerDown.Run();
        }
    }

    /// <summary>Runs a read job (no erase, no blank check) and reads the whole region.</summary>
    public byte[] Read() => Run(AlgoJobProcesses.JobReadTarget, 0, ExecutionFlowType.Normal, null, read: true);

    private void Run(DriverOperation operation, byte[] data)
    {
        switch (operation.Type)
        {
            case DriverOperationType.PreRegion:
            case DriverOperationType.Erase:
                operation.Operation.Run();
                break;
            case DriverOperationType.BlockBlankCheck:
                var blankCheck = Region.BlankCheckOperation[0];
                Stream(blankCheck, Enumerable.Repeat(blankCheck.RepeatData, (int)(Region.Size / blankCheck.RepeatLength)).SelectMany(b => b).ToArray());
                break;
            case DriverOperationType.BlockWrite:
                Stream(Region.Operations.OfType<IConsumeDataV3>().First(o => o.ModifiesDevice), data);
                break;
            case DriverOperationType.BlockVerify:
                Stream(Region.Operations.OfType<IConsumeDataV3>().First(o => !o.ModifiesDevice), data);
                break;
            case DriverOperationType.RegionCheckProtocol:
                Console.WriteLine($"Region {Region.Name}: CRC32 0x{Crc32.HashToUInt32(ReadRegion()):X8}");
                break;
        }
    }

    private void Stream(IConsumeDataV3 operation, byte[] data)
    {
        var slice = new Slice(data, operation.SliceSize);
        operation.BeginRange(Region, 0);
        operation.BeginWrite(slice);
        Api.StartWriteDmaTransfer(data);
        operation.EndWrite(slice);
        operation.EndRange(new[] { (int)Crc32.HashToUInt32(data) });
    }

    private byte[] ReadRegion()
    {
        var read = Region.Operations.OfType<IProduceDataV3>().First();
        var slice = new Slice(new byte[Region.Size], read.SliceSize);
        read.BeginRange(Region, 0);
        read.Read(slice);
        read.EndRange(new[] { (int)Crc32.HashToUInt32(slice.Data) });
        return slice.Data;
    }

    /// <summary>The whole region as one range of slices.</summary>
    private class Slice : IMultiSlice
    {
        public Slice(byte[] data, long sliceSize)
        {
            Data = data;
            NumberOfSlices = data.Length / sliceSize;
        }

        public long Length => Data.Length;
        public long NumberOfSlices { get; }
        public long SliceOffset => 0;
        public byte[] Data { get; }
    }
}
