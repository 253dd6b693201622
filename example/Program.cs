/*
 * The host's part, as a console program: runs steps on one algo against one simulated programmer
 * with its chip, in the order given.
 *   dotnet run --project example -- DEVICE ARG...
 * DEVICE: C20, D20, Dx1 or R21. Each ARG, in order:
 *   program=FILE | verify=FILE | read=FILE | erase | blankcheck | plugin | info       steps
 *   userrow=VALUE1,VALUE2,MASK1,MASK2 | securitybit                                     settings (hex)
 *   chip.did=HEX | chip.userrow=HEX,HEX | chip.secured | chip.serial=HEX (16 bytes)    the simulated chip
 */
using System.Globalization;
using AlgoTalnorioAtSamC20;
using DataIO.Viper.AlgoFrameworkEnhanced;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

// Builds one Host for the device named first, then handles each later argument in order against
// that same host and simulated chip, so a setting or chip change only affects the steps that come
// after it. Steps run jobs through the host, settings enable the algo's post-region operations,
// and chip.* arguments change the simulated chip's input. A ViperException fails only that
// argument: it is reported and later arguments still run, while any other exception ends the
// program. Exits with 2 on too few arguments, 1 if any step failed, otherwise 0.
if (args.Length < 2)
{
    Console.Error.WriteLine("usage: DEVICE (C20, D20, Dx1, R21) ARG... (see example/Program.cs)");
    return 2;
}

var host = new Host(args[0]);
Console.WriteLine(host.Description);

const int BceNone = 0, BceErase = 1, BceBlankCheck = 2;
bool failed = false;
foreach (var arg in args.Skip(1))
{
    // Splits at the first '=' only, so "chip.userrow=1,2" gives name "chip.userrow" and value
    // "1,2"; an argument without '=' gets an empty value.
    var (name, value) = arg.Contains('=') ? (arg[..arg.IndexOf('=')], arg[(arg.IndexOf('=') + 1)..]) : (arg, "");
    try
    {
        switch (name)
        {
            case "program":
                // Uses the erase / blank check mode that the algo set for itself, on region 0,
                // with the file padded with 0xFF to the region's size.
                host.Run(AlgoJobProcesses.JobSetTarget, host.AlgoBce, ExecutionFlowType.Normal, new[] { 0 }, host.Pad(File.ReadAllBytes(value)));
                break;
            case "verify":
                // A read job with no erase or blank check, so the queue only checks the padded
                // file against the flash.
                host.Run(AlgoJobProcesses.JobReadTarget, (JobBceProcessEraseBlankCheck)BceNone, ExecutionFlowType.Normal, new[] { 0 }, host.Pad(File.ReadAllBytes(value)));
                break;
            case "read":
                File.WriteAllBytes(value, host.Read());
                break;
            case "erase":
                // No regions and no data are passed.
                host.Run(AlgoJobProcesses.JobSetTarget, (JobBceProcessEraseBlankCheck)BceErase, ExecutionFlowType.Normal, null);
                break;
            case "blankcheck":
                host.Run(AlgoJobProcesses.JobSetTarget, (JobBceProcessEraseBlankCheck)BceBlankCheck, ExecutionFlowType.Normal, null);
                break;
            case "plugin":
                host.Run(AlgoJobProcesses.JobSetTarget, (JobBceProcessEraseBlankCheck)BceNone, ExecutionFlowType.Plugin, new[] { 0 });
                break;
            case "info":
                Console.WriteLine(host.Algo.CollectDeviceInfo());
                break;
            case "userrow":
                // Takes hex values in the order VALUE1, VALUE2, MASK1, MASK2 and enables the first
                // post-region operation.
                var userRow = (AlgoAtSamC20UserRow)host.Algo.PostRegionOperations[0];
                var v = Hex(value);
                (userRow.Enabled, userRow.UserRow1, userRow.UserRow2, userRow.UserRowMask1, userRow.UserRowMask2) = (true, v[0], v[1], v[2], v[3]);
                break;
            case "securitybit":
                host.Algo.PostRegionOperations[1].Enabled = true;
                break;
            case "chip.did":
                host.Chip.Did = Hex(value)[0];
                break;
            case "chip.userrow":
                (host.Chip.UserRow1, host.Chip.UserRow2) = (Hex(value)[0], Hex(value)[1]);
                break;
            case "chip.secured":
                host.Chip.Secured = true;
                break;
            case "chip.serial":
                host.SetSerialNumber(Convert.FromHexString(value));
                break;
            default:
                throw new ArgumentException($"unknown argument {arg}");
        }
        Console.WriteLine($"{arg}: ok");
    }
    catch (ViperException e)
    {
        Console.WriteLine($"{arg}: FAILED {e.ErrorCode}: {e.Message.Trim()}");
        failed = true;
    }
}

return failed ? 1 : 0;

// Each comma-separated item is parsed as hex without a 0x prefix, so "FF" gives 255.
static uint[] Hex(string list) => list.Split(',').Select(x => uint.Parse(x, NumberStyles.HexNumber)).ToArray();
