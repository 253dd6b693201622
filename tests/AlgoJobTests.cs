/*
 * Runs the flash programming algorithm for four device keys against the chip model held by Host.
 * The tests cover loading, power, the ID check, erase, blank check, program, read, verify, the
 * user row, the security bit, queue building and device info. Most tests build a Host for one
 * device and then run PowerUp and the ID check, or a whole job through host.Run. They then assert
 * on host.Chip's flash, words and user rows, or on the error code and message of the thrown
 * ViperException. The ID check needs PowerUp first, because an unpowered chip fails to connect.
 */
using AlgoTalnorioAtSamC20;
using DataIO.Viper.AlgoFrameworkEnhanced;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using Newtonsoft.Json.Linq;
using ViperExceptions;
using Xunit;
using static DataIO.Viper.DriverInterface.Driver.AlgoJobProcesses;

public class AlgoJobTests
{
    /// <summary>
    /// Job modes cast from their numeric values: 0 runs neither erase nor blank check, 1 erases and
    /// 2 blank-checks. The queue test also uses 4, which queues both erase and blank check.
    /// </summary>
    private const JobBceProcessEraseBlankCheck NoBce = 0, Erase = (JobBceProcessEraseBlankCheck)1, BlankCheck = (JobBceProcessEraseBlankCheck)2;
    /// <summary>
    /// Region list naming index 0, the single flash region each algorithm loads.
    /// </summary>
    private static readonly int[] Region0 = { 0 };

    /// <summary>
    /// Builds 3000 bytes from a seeded Random, so the same seed always gives the same file and
    /// seeds 1 and 2 give different ones. Pad must return a buffer as long as the flash, since
    /// tests compare the result to host.Chip.Flash byte for byte.
    /// </summary>
    private static byte[] RandomData(Host host, int seed)
    {
        var file = new byte[3000];
        new Random(seed).NextBytes(file);
        return host.Pad(file);
    }

    /// <summary>
    /// PostRegionOperations[0] is the User Row operation, as the name order in the load test shows,
    /// so the cast exposes its value and mask fields.
    /// </summary>
    private static AlgoAtSamC20UserRow UserRow(Host host) => (AlgoAtSamC20UserRow)host.Algo.PostRegionOperations[0];

    /// <summary>
    /// Each row pairs a device key with its one part name and its flash size in KiB, so 256 means
    /// 262144 bytes.
    /// </summary>
    [Theory]
    [InlineData("C20", "ATSAMC20E18A-M", 256)]
    [InlineData("D20", "ATSAMD20E16B-M", 64)]
    [InlineData("Dx1", "ATSAMD21E17D-M", 128)]
    [InlineData("R21", "ATSAMR21G18A-M", 256)]
    public void AlgoLoadsWithOneFlashRegionAndItsOperations(string device, string part, int kiloBytes)
    {
        var host = new Host(device);

        Assert.Equal(new[] { part }, host.Algo.PartNames);
        Assert.Equal("Microchip", host.Algo.Manufacturer.Name);
        var region = Assert.IsType<MemoryRegionV4>(Assert.Single(host.Algo.MemoryRegions));
        Assert.Equal(kiloBytes * 1024, region.Size);
        Assert.Equal(new[] { "Program", "Read", "Verify" }, region.Operations.Select(o => o.Name));
        Assert.Equal("BlankCheck", Assert.Single(region.BlankCheckOperation).Name);
        // The concatenation pins the order: one pre-region operation (ID Check), two post-region
        // ones (User Row, Security Bit), then the erase and power steps.
        Assert.Equal(new[] { "ID Check", "User Row", "Security Bit", "Chip Erase", "Power Up", "Power Down" },
            host.Algo.PreRegionOperations.Concat(host.Algo.PostRegionOperations)
                .Append(host.Algo.EraseOperation).Append(host.Algo.PowerUp).Append(host.Algo.PowerDown).Select(o => o.Name));
    }

    [Fact]
    public void PowerUpSuppliesTheTargetAndPowerDownCutsIt()
    {
        var host = new Host("C20");

        // PowerUp drives both supply rails to 3.3 V and leaves pin EX5 low. PowerDown returns both
        // rails to zero with EX17 low.
        host.Algo.PowerUp.Run();
        Assert.Equal((3.3f, 3.3f), (host.Api.VccVoltage, host.Api.VioVoltage));
        Assert.False(host.Api.Pins["EX5"]);

        host.Algo.PowerDown.Run();
        Assert.Equal((0f, 0f), (host.Api.VccVoltage, host.Api.VioVoltage));
        Assert.False(host.Api.Pins["EX17"]);
    }

    [Theory]
    [InlineData("C20")]
    [InlineData("D20")]
    public void IdCheckPassesOnTheExpectedChipAndReadsItsIdentity(string device)
    {
        var host = new Host(device);
        host.SetSerialNumber(Enumerable.Range(1, 16).Select(i => (byte)i).ToArray());
        // Seeds the calibration word at the address the parameters name, so the value the ID check
        // reads can be compared with 0x1234.
        host.Chip.Words[host.Algo.AtSamC20Parameters.NvmSoftwareCalibrationAddress] = 0x1234;

        host.Algo.PowerUp.Run();
        // The ID check runs on a powered chip and fills the parameters with the unique ID, both
        // user row words and the calibration value.
        host.Algo.PreRegionOperations[0].Run();

        var parameters = host.Algo.AtSamC20Parameters;
        Assert.Equal(Enumerable.Range(1, 16).Select(i => (byte)i), parameters.ChipUniqueId);
        Assert.Equal((host.Chip.UserRow1, host.Chip.UserRow2), (parameters.DeviceNvmUserRow1Value, parameters.DeviceNvmUserRow2Value));
        Assert.Equal(0x1234u, parameters.NvmSwCalibrationValue);
    }

    [Fact]
    public void IdCheckSetsTheClockDividerOfD2xChips()
    {
        var host = new Host("Dx1");
        // The word is preset only on the Dx1 device, so any rewrite by the ID check shows up in
        // the assertion.
        host.Chip.Words[0x40000820] = 0x0000_0382;

        host.Algo.PowerUp.Run();
        host.Algo.PreRegionOperations[0].Run();

        Assert.Equal(0x0000_0182u, host.Chip.Words[0x40000820]);
    }

    [Theory]
    [InlineData(0x1100_050Au, null)] // revision bits lie outside the mask
    [InlineData(0x1101_000Au, "IdCheckFailed")]
    public void IdCheckComparesTheDidUnderItsMask(uint did, string error)
    {
        var host = new Host("C20");
        host.Chip.Did = did;

        host.Algo.PowerUp.Run();
        // Record.Exception yields null when the check passes, so the passing row expects a null
        // error code string.
        var e = Record.Exception(() => host.Algo.PreRegionOperations[0].Run());

        Assert.Equal(error, (e as ViperException)?.ErrorCode.ToString());
    }

    [Fact]
    public void IdCheckFailsToConnectToAnUnpoweredChip()
    {
        var host = new Host("C20");

        // Without PowerUp the SWD connect step fails, and the message names ConnectSwd.
        var e = Assert.Throws<ViperException>(() => host.Algo.PreRegionOperations[0].Run());

        Assert.Equal(ErrorCodes.SwdConnectionError, e.ErrorCode);
        Assert.Contains("ConnectSwd", e.Message);
    }

    [Fact]
    public void CompareFailsWhenTheChipStopsAnswering()
    {
        var host = new Host("C20");
        host.Algo.PowerUp.Run();
        host.Algo.PreRegionOperations[0].Run();
        var design = host.Algo.AtSamC20Parameters.AlgoSwdDesignAtSam;
        // Reads the DID while the chip still answers, so the later compare uses the value the chip
        // returned.
        design.SWD_ReadMemSet(out uint did, AtSamRegisters.DSU_DID_ADDR);

        host.Api.VccPowerDown();

        // After VCC is cut, the compare against the earlier DID returns true, which is how this
        // method reports the failed comparison.
        Assert.True(design.SWD_CompareMemSet(AtSamRegisters.DSU_DID_ADDR, did));
    }

    [Fact]
    public void SecuredChipIsErasedAndUnsecuredOnlyByAJobThatErases()
    {
        var host = new Host("C20");
        // A first erase job brings the chip to an erased, unsecured state before the test secures
        // it.
        host.Run(JobSetTarget, Erase, ExecutionFlowType.Normal, null);
        host.Chip.Secured = true;
        host.Chip.Flash[0] = 0;

        // A read job with no erase must stop on the secured chip with a connection error and leave
        // the flash alone, so byte 0 stays zero.
        var e = Assert.Throws<ViperException>(() => host.Run(JobReadTarget, NoBce, ExecutionFlowType.Normal, null));
        Assert.Equal(ErrorCodes.SwdConnectionError, e.ErrorCode);
        Assert.Contains("Chip is Secured", e.Message);
        Assert.Equal(0, host.Chip.Flash[0]);

        // Only an erasing job clears the secured state, and it sets the flash back to 0xFF.
        host.Run(JobSetTarget, Erase, ExecutionFlowType.Normal, null);
        Assert.False(host.Chip.Secured);
        Assert.Equal(0xFF, host.Chip.Flash[0]);
    }

    [Fact]
    public void EraseClearsTheFlashAndTheProtectionBitsOfTheUserRow()
    {
        var host = new Host("C20");
        host.Chip.UserRow1 = 0xB150_88F8; // BOOTPROT 0
        host.Chip.UserRow2 = 0x0000_F8BB; // LOCK bits cleared
        Array.Fill(host.Chip.Flash, (byte)0x5A);

        // Erase sets the low three bits of the first user row word (0xB15088F8 to 0xB15088FF) and
        // the upper 16 bits of the second (0x0000F8BB to 0xFFFFF8BB). The other bits stay as they
        // were.
        host.Run(JobSetTarget, Erase, ExecutionFlowType.Normal, null);

        Assert.All(host.Chip.Flash, b => Assert.Equal(0xFF, b));
        Assert.Equal((0xB150_88FFu, 0xFFFF_F8BBu), (host.Chip.UserRow1, host.Chip.UserRow2));
        // The ID check ran again after the power cycle and read the new user row.
        Assert.Equal(0xFFFF_F8BBu, host.Algo.AtSamC20Parameters.DeviceNvmUserRow2Value);
    }

    [Fact]
    public void BlankCheckPassesOnErasedFlashAndNamesTheFirstDifferenceOtherwise()
    {
        var host = new Host("C20");
        // The first blank check runs on erased flash and must pass.
        host.Run(JobSetTarget, BlankCheck, ExecutionFlowType.Normal, null);
        // Clearing byte 0x1002 makes the word at 0x1000 read 0xFF00FFFF, because the third byte of
        // the word sits in bits 23:16. The message reports the word's address, not the byte's.
        host.Chip.Flash[0x1002] = 0x00;

        var e = Assert.Throws<ViperException>(() => host.Run(JobSetTarget, BlankCheck, ExecutionFlowType.Normal, null));

        Assert.Equal(ErrorCodes.BlankCheckFailed, e.ErrorCode);
        Assert.Contains("Expected:0xFFFFFFFF, Actual:0xFF00FFFF, Address:0x00001000", e.Message);
    }

    [Theory]
    [InlineData("C20")]
    [InlineData("R21")]
    public void ProgramPutsTheFileInFlashAndReadReturnsIt(string device)
    {
        var host = new Host(device);
        Array.Fill(host.Chip.Flash, (byte)0x00);
        var data = RandomData(host, 1);

        // host.AlgoBce is the device's own erase and blank-check mode. After the job the whole
        // flash equals the padded file, and a read returns it unchanged.
        host.Run(JobSetTarget, host.AlgoBce, ExecutionFlowType.Normal, Region0, data);

        Assert.Equal(data, host.Chip.Flash);
        Assert.Equal(data, host.Read());
    }

    [Fact]
    public void ProgramWithoutEraseOverOtherDataFailsTheRangeCrc()
    {
        var host = new Host("C20");
        Array.Fill(host.Chip.Flash, (byte)0x0F);

        // The flash holds 0x0F everywhere and no erase runs, so after programming the range CRC
        // does not match the file and the job fails with VerifyFailed.
        var e = Assert.Throws<ViperException>(() =>
            host.Run(JobSetTarget, NoBce, ExecutionFlowType.Normal, Region0, host.Pad(new byte[] { 0xF0 })));

        Assert.Equal(ErrorCodes.VerifyFailed, e.ErrorCode);
        Assert.Contains("CRC32 mismatch", e.Message);
    }

    [Fact]
    public void VerifyPassesOnTheProgrammedDataAndFailsOnOtherData()
    {
        var host = new Host("C20");
        var data = RandomData(host, 1);
        host.Run(JobSetTarget, host.AlgoBce, ExecutionFlowType.Normal, Region0, data);

        host.Run(JobReadTarget, NoBce, ExecutionFlowType.Normal, Region0, data);
        // A read job verifying against a file from another seed fails with VerifyError, a
        // different code from the VerifyFailed raised by the program-time CRC.
        var e = Assert.Throws<ViperException>(() => host.Run(JobReadTarget, NoBce, ExecutionFlowType.Normal, Region0, RandomData(host, 2)));

        Assert.Equal(ErrorCodes.VerifyError, e.ErrorCode);
        Assert.Contains("Verify Operation Fail", e.Message);
    }

    [Fact]
    public void UserRowIsWrittenUnderItsMaskThenVerified()
    {
        var host = new Host("C20");
        host.Chip.UserRow1 = 0x1234_5678;
        // Mask bits set to 1 take the new value and the rest keep the chip's: 0x12345678 with
        // value 0xAAAAAAAA under mask 0x0000FFFF becomes 0x1234AAAA.
        var userRow = UserRow(host);
        (userRow.Enabled, userRow.UserRow1, userRow.UserRowMask1, userRow.UserRow2, userRow.UserRowMask2) =
            (true, 0xAAAA_AAAA, 0x0000_FFFF, 0xFFFF_5555, 0x0000_FFFF);

        host.Run(JobSetTarget, NoBce, ExecutionFlowType.Normal, null);
        Assert.Equal((0x1234_AAAAu, 0xFFFF_5555u), (host.Chip.UserRow1, host.Chip.UserRow2));

        host.Run(JobReadTarget, NoBce, ExecutionFlowType.Normal, null);
        // Changing bit 0 of the second word, which holds bits 63:32 of the row, makes the next
        // read job's verify fail and name that half.
        host.Chip.UserRow2 = 0xFFFF_5554;
        var e = Assert.Throws<ViperException>(() => host.Run(JobReadTarget, NoBce, ExecutionFlowType.Normal, null));
        Assert.Equal(ErrorCodes.VerifyFailed, e.ErrorCode);
        Assert.Contains("User Row [63:32]", e.Message);
    }

    [Fact]
    public void PluginFlowReadsTheUserRowOfTheChip()
    {
        var host = new Host("C20");
        host.Chip.UserRow1 = 0x1234_5678;

        // The plugin flow reads the chip's user row into the operation's fields.
        host.Run(JobSetTarget, NoBce, ExecutionFlowType.Plugin, Region0);

        Assert.Equal(0x1234_5678u, UserRow(host).UserRow1);
    }

    [Fact]
    public void SecurityBitSecuresTheChipInAProgramJobOnly()
    {
        var host = new Host("C20");
        // Index 1 of the post-region operations is Security Bit, and enabling it secures the chip
        // only in a program job.
        host.Algo.PostRegionOperations[1].Enabled = true;

        // A read job with the same operation enabled leaves the chip unsecured.
        host.Run(JobReadTarget, NoBce, ExecutionFlowType.Normal, null);
        Assert.False(host.Chip.Secured);

        var data = RandomData(host, 1);
        host.Run(JobSetTarget, host.AlgoBce, ExecutionFlowType.Normal, Region0, data);
        Assert.Equal(0x1_0000u, host.Chip.ReadWord(0x4100_2100) & 0x1_0000); // DSU STATUSB.PROT

        // A read job erases nothing: it fails on the secured chip and leaves the flash as programmed.
        Assert.Contains("Chip is Secured", Assert.Throws<ViperException>(() => host.Read()).Message);
        Assert.Equal(data, host.Chip.Flash);
    }

    /// <summary>
    /// Renders a queue as Type or Type:Name entries joined by '|', so the expected strings below
    /// read as ordered steps.
    /// </summary>
    private static string Describe(Queue<DriverOperation> queue) =>
        string.Join("|", queue.Select(o => o.Operation == null ? $"{o.Type}" : $"{o.Type}:{o.Operation.Name}"));

    /// <summary>
    /// Mode 0 adds nothing before the region steps, 1 adds Chip Erase, 2 adds only BlockBlankCheck,
    /// and 4 adds both before writing. A read job with a region only verifies, and with no region
    /// the block steps drop out. Enabled post-region operations follow the block steps and carry
    /// the type PreRegion.
    /// </summary>
    [Theory]
    [InlineData(0, JobSetTarget, true, false, "PreRegion:ID Check|BlockWrite|BlockVerify")]
    [InlineData(1, JobReadTarget, true, false, "PreRegion:ID Check|Erase:Chip Erase|BlockVerify")]
    [InlineData(2, JobSetTarget, false, false, "PreRegion:ID Check|BlockBlankCheck")]
    [InlineData(4, JobSetTarget, true, true,
        "PreRegion:ID Check|Erase:Chip Erase|BlockBlankCheck|BlockWrite|BlockVerify|PreRegion:User Row|PreRegion:Security Bit")]
    public void NormalQueueFollowsTheBceModeTheProcessAndTheEnabledOperations(int bce, AlgoJobProcesses process, bool region, bool postOperations, string expected)
    {
        var host = new Host("C20");
        // Enables or disables both post-region operations together.
        host.Algo.PostRegionOperations.ForEach(o => o.Enabled = postOperations);
        (host.Algo.JobBceProcessEnum, host.Algo.JobProcessEnum) = ((JobBceProcessEraseBlankCheck)bce, process);

        var queue = host.Algo.ConstructOperationQueue(ExecutionFlowType.Normal, region ? Region0 : null);

        Assert.Equal(expected, Describe(queue));
        // EraseSecurityBit is set for the erasing modes 1 and 4 and clear for 0 and 2.
        Assert.Equal(bce % 2 == 1 || bce == 4, host.Algo.AtSamC20Parameters.EraseSecurityBit);
    }

    [Fact]
    public void PluginQueueChecksTheRegionsAndReportsTheUserRow()
    {
        var host = new Host("C20");

        // A plugin queue puts a region check where the block steps would be, then reads the user
        // row, and it switches the job process to status reporting.
        var queue = host.Algo.ConstructOperationQueue(ExecutionFlowType.Plugin, Region0);

        Assert.Equal("PreRegion:ID Check|RegionCheckProtocol|PreRegion:User Row", Describe(queue));
        Assert.Equal((int)JobReportAlgoStatus, host.Algo.AtSamC20Parameters.JobProcess);
        // An empty region list is refused with InvalidParameters while the queue is built.
        var e = Assert.Throws<ViperException>(() => host.Algo.ConstructOperationQueue(ExecutionFlowType.Plugin, Array.Empty<int>()));
        Assert.Equal(ErrorCodes.InvalidParameters, e.ErrorCode);
    }

    [Fact]
    public void DeviceInfoCarriesTheChipsUniqueId()
    {
        var host = new Host("C20");
        host.SetSerialNumber(Convert.FromHexString("00112233445566778899AABBCCDDEEFF"));
        // A job runs first so that the ID check has read the unique ID that CollectDeviceInfo
        // reports.
        host.Run(JobReadTarget, NoBce, ExecutionFlowType.Normal, null);

        var info = JObject.Parse(host.Algo.CollectDeviceInfo());

        // Each byte is written as a space followed by two upper-case hex digits, so the string
        // starts with a space.
        Assert.Equal(" 00 11 22 33 44 55 66 77 88 99 AA BB CC DD EE FF", (string)info["DeviceInfo"]["UniqueId"]);
    }
}
