/*
 * Describes the ATSAMD21E17D-M to the programming framework, with the same two-phase setup as the
 * other device classes. The constructor fixes the device identity, a 128 KiB size, default
 * user-row words and masks, and help text. Init later builds the shared parameter object and
 * initializes the data context with it. It then registers a flash region whose blank-check, write,
 * read and verify operations all share that object, and adds ID-check, user-row, security-bit,
 * power and erase operations. Parameter values and the 1024 slice size match the ATSAMD20 class;
 * the size, DSU ID, parameter type and second user-row word differ.
 */
using AlgoBase;
using AlgoFoundation;
using AlgoPhy;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using System.Collections.Generic;
using System.Linq;

namespace AlgoTalnorioAtSamC20.AlgoAtSamDx1
{
    /// <summary>
    /// Adds no behaviour of its own; it only supplies device constants and the operation setup.
    /// </summary>
    public class AlgoAtSamDx1 : AlgoAtSamC20
    {
        public AlgoAtSamDx1()
        {
            Name = "ATSAMDx1 Algo";
            DriverFeature = "Flash, NVM User Row and Security";
            Keywords = "ATSAMD21/DA1";

            /* ------- DEVICE CONSTANTS --------- */
            Manufacturer = ManufacturerList.Microchip;
            DeviceId = 17587;
            MemorySize = "128kByte";// USED TO PAD MEMORY WITH REDUNDANT 0xFF
            DeviceMenuName = "ATSAMD21E17D-M";
            PartNamesString = "ATSAMD21E17D-M";
            DevicePackage = "VQFN32";
            AdapterListString = "120124";
            // 0x20000 / 1024 = 128 pages, so the flash region in Init is 131072 bytes.
            NumUserPages = 0x20000 / 1024;
            // Passed into the parameters as DsuDid, with DsuDidMask 0xFFFFF0FF.
            DsuDid = 0x1001_2094;
            /* ------- DEVICE CONSTANTS --------- */

            DriverId = CalculateDriverId(DeviceId, Version, AlgoTypeVersion, AlgoFlavor);

            UserRow1 = 0xD8E0_C7FF;
            UserRowMask1 = 0xFE01_FF77;

            // Second user-row word, 0xFFFF_FC5D here; it is passed to the user-row operation
            // together with its mask.
            UserRow2 = 0xFFFF_FC5D;
            UserRowMask2 = 0xFFFF_01FF;

            // Restricts which pin resources the algorithm may claim.
            PinResourceFilter = new string[] {"EX1", "EX2", "EX3", "EX4", "EX5", "EX6", "EX7", "EX8", "EX9", "EX17"};

            // Note: This MUST be included in all Algo for V3 data interface sets,
            // else backward compatibility will be lost with the Driver Factory
            AlgoVersioning = new AlgoVersioning("MB_3_V03");

            // create AlgoAtSamC20Data, which is a context specific to the operations
            AlgoAtSamC20Data = new AlgoAtSamC20Data(classRef: this);

            JobBceProcessEnum = JobBceProcessEraseBlankCheck.Erase_BlankCheck_UserTest;

            // Help text for users; the WDT Window and BOD33 Hysteresis defaults in this table
            // differ from the ATSAMD20 text.
            FootNotes =
                @"Use the settings to enable User Row programming.
Set the desired values for the NVM User Row in 'User Row [31-0]' and 'User Row [63-32]'.
Select which bit of NVM user row to program and verify by setting 'User Row Mask [31-0]'
and 'User Row Mask [63-32]' by setting the corresponding bit to '1'.

Example: If NVM User Row[31:0] Mask = 0xFE01 FF77. It means the bit3, bit7 and
bit[26-17] of the NVM User Row will not be changed during programming.
Other bits will be programed with data from NVM User Row[31:0].

Register definition - NVM User Row Mapping :
  Bit        Name                            Default Settings:    
  2:0        BOOTPROT                        0x7
   3         Reserved                        Do not modify
  6:4        EEPROM                          0x7
   7         Reserved                        Do not modify
 13:8        BOD33 Level                     0x7
  14         BOD33 Enable                    0x1
 16:15       BOD33 Action                    0x1
 24:17       Reserved                        Do not modify
  25         WDT Enable                      0x0
  26         WDT Always-On                   0x0
 30:27       WDT Period                      0xB
 34:31       WDT Window                      0x5
 38:35       WDT EWOFFSET                    0xB
  39         WDT WEN                         0x0
  40         BOD33 Hysteresis                0x0
 47-41       Reserved                        Do not modify
 63:48       LOCK                            0xFFFF

Use the settings to enable Security.
Enable ERASE to remove any protection and security.
";
        }


        /// <summary>
        /// Called after the constructor; the order of steps matters, because later objects take
        /// earlier ones as arguments.
        /// </summary>
        public override void Init()
        {
            // # 1) parse PartNamesString and AdapterListString
            AdapterIds = CreateAdapterListFromAdapterString(AdapterListString);
            // The `as` cast below gives null rather than throwing when FpgaApi has another type.
            PartNames = CreatePartNamesListFromPartNamesString(PartNamesString);

            // # 2) Connect to FPGA-API
            FpgaApiMb3V03 = FpgaApi as VhdlMB3_V03Api;

            // AlgoTypeAtSam is ATSAMDx1 here. The other values set the SWD access setup, timing
            // and the addresses of the serial number and calibration words.
            AtSamC20Parameters = new AlgoAtSamParameter
            {
                AlgoTypeAtSam = AlgoTypeAtSam.ATSAMDx1,

                DutId = DutId,

                ApSelectInitVal = 0x0,
                ApCswInitValue = 0x03000040,
                NvicBaseAddress = 0xE000E000,
                DwtBaseAddress = 0xE0001000,

                SwdClockSpeed = 4_000_000,

                FlashStartAddress = 0x0,
                DsuDid = DsuDid,
                DsuDidMask = 0xFFFFF0FF,

                AlgoSwdDesignAtSam = new AlgoSwdDesignTalnorioAtsamC2x.AlgoSwdDesignAtsamC2x(FpgaApiMb3V03),

                EraseDelay = 300,
                ProgDelay = 100,
                ProgPageSize = 64,
                OptionBytesStartAddress = 0x1FFFF800,

                SerialNumberAddress1 = 0x80A00C,
                SerialNumberAddress2 = 0x80A040,
                SerialNumberAddress3 = 0x80A044,
                SerialNumberAddress4 = 0x80A048,
                NvmSoftwareCalibrationAddress = 0x00806020,
            };

            // The data context captures the parameters here, so they must be fully set first.
            AlgoAtSamC20Data.Init(FpgaApiMb3V03, AtSamC20Parameters);
            // # 3) Register the Program Memory physical memory region

            var features = new Dictionary<string, string>();

            // 128 pages * 1024 = 131072 bytes from address 0. The same 1024 is the slice size of
            // the write, read, verify and blank-check operations.
            Flash = new MemoryRegionV4("Flash", NumUserPages * 1024, 1, 0, 0xFF, 1024, false, AtSamC20Parameters.FlashStartAddress, features);
            this.MemoryRegions.Add(Flash);

            // # 5) Create the Blank Check operation.
            Flash.BlankCheckOperation.Add(new AlgoAtSamC20BlankCheck(FpgaApiMb3V03, AtSamC20Parameters, 1024));
            // # 7) Create the Write operation.

            Flash.Operations.Add(new AlgoAtSamC20Write(FpgaApiMb3V03, AtSamC20Parameters, 1024));

            // # Create the Read operation.
            // The Read and verify operations require the same parameter list
            // The Read operation needs to add to the region after the Write operation is added
            Flash.Operations.Add(new AlgoAtSamC20Read(FpgaApiMb3V03, AtSamC20Parameters, 1024));

            // # 8) Create the Verify operation.
            Flash.Operations.Add(new AlgoAtSamC20Verify(FpgaApiMb3V03, AtSamC20Parameters, 1024));


            // # 12) Create the PowerUp Application.
            // # 13) Create the PowerDown Application.
            PowerUp = new AlgoAtSamC20PowerUp(FpgaApiMb3V03);
            // Created before the erase operation, which is given both power objects.
            PowerDown = new AlgoAtSamC20PowerDown(FpgaApiMb3V03);

            // Index 0 of PreRegionOperations; the erase operation relies on that position.
            PreRegionOperations.Add(new AlgoAtSamC20IdCheck(FpgaApiMb3V03, AtSamC20Parameters, AlgoAtSamC20Data));
            // Runs after the flash region, with the user-row values and masks from the
            // constructor.
            PostRegionOperations.Add(new AlgoAtSamC20UserRow(FpgaApiMb3V03, AtSamC20Parameters, AlgoAtSamC20Data, UserRow1, UserRowMask1, UserRow2, UserRowMask2));
            PostRegionOperations.Add(new AlgoAtSamC20SecurityBit(FpgaApiMb3V03, AtSamC20Parameters, AlgoAtSamC20Data));

            // Erase reuses the power operations and the ID check, so it has to come last.
            EraseOperation = new AlgoAtSamC20Erase(FpgaApiMb3V03, AtSamC20Parameters, AlgoAtSamC20Data, PowerDown, PowerUp, PreRegionOperations[0]);

        }
    }
}
