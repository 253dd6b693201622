/*
 * Drives erase, blank check, program, verify and NVM User Row and security handling for one
 * microcontroller variant over SWD, using an FPGA-based programmer API. The constructor fills the
 * device description and the default User Row data and masks. Init builds a single
 * AlgoAtSamParameter object and hands it to the data helper and to every operation, so they all
 * see the same SWD design, addresses and job flags. ConstructOperationQueue then turns the job
 * settings into an ordered queue, and it writes JobProcess and EraseSecurityBit into that shared
 * object. Init must therefore run before any queue is built or any operation runs.
 */
using AlgoFoundation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AlgoPhy;
using AlgoSwd;
using AlgoBase;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.AlgoFrameworkEnhanced;
using AlgoSwdDesignTalnorioAtsamC2x;
using System.Linq;
using Newtonsoft.Json;
using ViperExceptions;

namespace AlgoTalnorioAtSamC20
{
    public partial class AlgoAtSamC20 : AlgoSwd.AlgoSwd, IDriverOperationQueue
    {
        /// <summary>
        /// Codes for the BCE job setting, compared with JobBceProcessEnum in
        /// ConstructOperationQueue: 1, 3 and 4 queue a chip erase, and 2, 3 and 4 queue a blank
        /// check.
        /// </summary>
        private const int BceErase = 1;
        private const int BceBlankCheck = 2;
        private const int BceEraseBlankCheck = 3;
        private const int BceEraseBlankCheckProgram = 4;

        /// <summary>
        /// Codes for JobProcessEnum; 255 never comes from the job setting and is only written into
        /// JobProcess by the plugin flow.
        /// </summary>
        private const int ProcessProgram = 0;
        private const int ProcessVerify = 1;
        private const int ProcessInternalVerify = 255;

        public AlgoAtSamC20()
            : base()

        {
            Name = "ATSAMC20 / C21 Algo";
            DriverFeature = "Flash, NVM User Row and Security";
            Keywords = "ATSAM";
            AlgoTypeVersion = 1;
            Version = 2;
            AlgoFlavor = 0;
            Manufacturer = ManufacturerList.Microchip;
            IoVoltageLevels = VoltageLevels.ThreeV3;
            DeviceId = 40376;
            MemorySize = "256kByte";
            DeviceMenuName = "ATSAMC20E18A-M";
            PartNamesString = "ATSAMC20E18A-M";
            DevicePackage = "VQFN32";
            AdapterListString = "120124";
            NumUserPages = 256;
            // Copied by value into the parameter object in Init, next to a DsuDidMask of
            // 0xFFFF_00FF, so a change made after Init does not reach the operations.
            DsuDid = 0x1100_000A; // From device data sheet. Modified for USR tools.
            // Derived from DeviceId, Version, AlgoTypeVersion and AlgoFlavor, so it must stay
            // after those four assignments.
            DriverId = CalculateDriverId(DeviceId, Version, AlgoTypeVersion, AlgoFlavor);
            // Default User Row data and masks; Init passes them by value to the User Row
            // operation, so later changes only take effect after Init runs again.
            UserRow1 = 2974845183;
            UserRowMask1 = 4227989367;
            UserRow2 = 4294965435;
            UserRowMask2 = 4294902783;
            PinResourceFilter = new string[] { "EX1", "EX2", "EX3", "EX4", "EX5", "EX6", "EX7", "EX8", "EX9", "EX17" };
            AlgoVersioning = new AlgoVersioning("MB_3_V03");
            // Gets a back-reference to this driver; its API and parameters are supplied later by
            // Init.
            AlgoAtSamC20Data = new AlgoAtSamC20Data(this);

            // Set the job type associate with BCE
            JobBceProcessEnum = (JobBceProcessEraseBlankCheck)BceEraseBlankCheck;

            // Shown to the user; the mask example means bits that are 0 in a mask keep the
            // device's current value, which matches the merge in WriteUserRow.
            FootNotes =
@"Use the settings to enable User Row programming.
Set the desired values for the NVM User Row in 'User Row [31-0]' and 'User Row [63-32]'.
Select which bit of NVM user row to program and verify by setting 'User Row Mask [31-0]'
and 'User Row Mask [63-32]' by setting the corresponding bit to '1'.

Example: If NVM User Row[31:0] Mask = 0xFC01 FF77. It means the bit3, bit7 and
bit[25-17] of the NVM User Row will not be changed during programming.
Other bits will be programed with data from NVM User Row[31:0].

Register definition - NVM User Row Mapping :
  Bit        Name                            Default Settings:    
  2:0        BOOTPROT                        0x7
   3         Reserved                        0x1
  6:4        EEPROM                          0x7
   7         Reserved                        0x1
 13:8        BODVDD Level                    0x8
  14         BODVDD Disable                  0x0
 16:15       BODVDD Action                   0x1
 25:17       BODCORE calibration             0xA8 - Do not change
  26         WDT Enable                      0x0
  27         WDT Always-On                   0x0
 31:28       WDT Period                      0xB
 35:32       WDT Window                      0xB
 39:36       WDT EWOFFSET                    0xB
  40         WDT WEN                         0x0
  41         BODVDD Hysteresis               0x0
  42         BODCORE calibration             0x0 - Do not change
 63:48       LOCK                            0xFFFF

Use the settings to enable Security.
Enable ERASE to remove any protection and security.
";
        }

        /// <summary>
        /// Shared helper for SWD connect, User Row writes and formatting, used by the ID check,
        /// User Row, security and erase operations.
        /// </summary>
        public AlgoAtSamC20Data AlgoAtSamC20Data { get; set; }
        /// <summary>
        /// Created by Init; ConstructOperationQueue writes JobProcess and EraseSecurityBit into it.
        /// </summary>
        public AlgoAtSamParameter AtSamC20Parameters { get; set; }

        /// <summary>
        /// Assigned in Init; holds the blank check, write, read and verify slice operations.
        /// </summary>
        [MemoryRegion("ARM Cortex M0")]
        public MemoryRegionV4 Flash
        {
            get;
            set;
        }

        [Configurable("Device ID Value", ConfigurationAccess.ReadOnly, "from DSU Register", ConfigurationPresentation.Hexadecimal)]
        public uint DsuDid { get; set; }

        public uint UserRow1 { get; set; }
        public uint UserRowMask1 { get; set; }
        public uint UserRow2 { get; set; }
        public uint UserRowMask2 { get; set; }

        /// <summary>
        /// Builds the whole operation graph; each constructor below captures FpgaApiMb3V03 and the
        /// parameter object, so their order follows from what each one needs.
        /// </summary>
        public override void Init()
        {
            AdapterIds = CreateAdapterListFromAdapterString(AdapterListString);
            PartNames = CreatePartNamesListFromPartNamesString(PartNamesString);

            // The `as` cast yields null when FpgaApi is a different type, and every operation
            // built below receives that value.
            FpgaApiMb3V03 = FpgaApi as VhdlMB3_V03Api;

            // DutId and DsuDid are copied here at Init time, and this one instance is shared by
            // every operation created below.
            AtSamC20Parameters = new AlgoAtSamParameter
            {
                AlgoTypeAtSam = AlgoTypeAtSam.ATSAMC2x,
                DutId = DutId,
                ApSelectInitVal = 0x0,
                ApCswInitValue = 0x0300_0040,
                NvicBaseAddress = 0xE000_ED00,
                DwtBaseAddress = 0xE000_1000,
                SwdClockSpeed = 4000000, // Hz --> 4MHz
                FlashStartAddress = 0,
                DsuDid = DsuDid,
                DsuDidMask = 0xFFFF_00FF,
                AlgoSwdDesignAtSam = new AlgoSwdDesignAtsamC2x(FpgaApiMb3V03),
                EraseDelay = 0x012C,
                ProgDelay = 0x0064,
                ProgPageSize = 64,   // See Nvm Controller Section in the datasheet
                OptionBytesStartAddress = 0x1FFF_F800,
                SerialNumberAddress1 = 0x0080_A00C,
                SerialNumberAddress2 = 0x0080_A040,
                SerialNumberAddress3 = 0x0080_A044,
                SerialNumberAddress4 = 0x0080_A048,
                NvmSoftwareCalibrationAddress = 0x0080_6020,
            };

            // Must come before any operation that uses AlgoAtSamC20Data, because its SWD methods
            // dereference these parameters.
            AlgoAtSamC20Data.Init(FpgaApiMb3V03, AtSamC20Parameters);

            IDictionary<string, string> map = new Dictionary<string, string>();

            // Size is NumUserPages * 1024, i.e. 256 * 1024 = 262144 bytes with the defaults, with
            // 0xff as the blank value and a 1024-byte page starting at FlashStartAddress 0.
            Flash = new MemoryRegionV4("Flash", NumUserPages * 1024, 1, 0, 0xff, 1024, false, AtSamC20Parameters.FlashStartAddress, map);
            MemoryRegions.Add(Flash);

            // The 1024-byte slice size matches the page size of 1024 given to the region above.
            Flash.BlankCheckOperation.Add(new AlgoAtSamC20BlankCheck(FpgaApiMb3V03, AtSamC20Parameters, 1024)); // Max slice size for pagesize of 1024
            Flash.Operations.Add(new AlgoAtSamC20Write(FpgaApiMb3V03, AtSamC20Parameters, 1024)); // Max slice size for pagesize of 1024
            Flash.Operations.Add(new AlgoAtSamC20Read(FpgaApiMb3V03, AtSamC20Parameters, 1024)); // Max slice size for pagesize of 1024
            Flash.Operations.Add(new AlgoAtSamC20Verify(FpgaApiMb3V03, AtSamC20Parameters, 1024)); // Max slice size for pagesize of 1024

            PowerUp = new AlgoAtSamC20PowerUp(FpgaApiMb3V03);
            PowerDown = new AlgoAtSamC20PowerDown(FpgaApiMb3V03);

            // The ID check must stay at index 0: the erase operation and ConstructOperationQueue
            // both use PreRegionOperations[0].
            PreRegionOperations.Add(new AlgoAtSamC20IdCheck(FpgaApiMb3V03, AtSamC20Parameters, AlgoAtSamC20Data));

            // The User Row operation must stay at index 0 and the security bit operation at index
            // 1, because ConstructOperationQueue picks them by these indices.
            PostRegionOperations.Add(new AlgoAtSamC20UserRow(FpgaApiMb3V03, AtSamC20Parameters, AlgoAtSamC20Data, UserRow1, UserRowMask1, UserRow2, UserRowMask2));
            PostRegionOperations.Add(new AlgoAtSamC20SecurityBit(FpgaApiMb3V03, AtSamC20Parameters, AlgoAtSamC20Data));

            // Receives the power operations and the ID check so it can power-cycle and reconnect
            // after it rewrites protection bits in the User Row.
            EraseOperation = new AlgoAtSamC20Erase(FpgaApiMb3V03, AtSamC20Parameters, AlgoAtSamC20Data, PowerDown, PowerUp, PreRegionOperations[0]);
        }

        /// <summary>
        /// Delegates to the base check across both pre-region sets and both post-region sets.
        /// </summary>
        public override bool Validate(ref Collection<DriverValidationError> errors)
        {
            return ValidateOperations(ref errors, PreRegionOperations, PreRegionOperationsSet2,
                 PostRegionOperations, PostRegionOperationsSet2);
        }

        /// <summary>
        /// Serializes {"Version":1,"DeviceInfo":{"UniqueId":...},"ExtendedInfo":{}}; the id is
        /// formatted by ConvertByteToString, so bytes 0x12, 0xAB become " 12 AB".
        /// </summary>
        public override string CollectDeviceInfo()
        {
            string uniqueId = AlgoAtSamC20Data.ConvertByteToString(AtSamC20Parameters.ChipUniqueId);
            var deviceInfo = new { UniqueId = uniqueId };
            var extendedInfo = new { };
            var info = new { Version = 1, DeviceInfo = deviceInfo, ExtendedInfo = extendedInfo };
            return JsonConvert.SerializeObject(info);
        }

        /// <summary>
        /// Example: Normal flow, BCE code 3, process 0 and regions {0} give ID check, Erase,
        /// BlankCheck, BlockWrite, BlockVerify, followed by whichever post-region operations are
        /// enabled.
        /// </summary>
        public Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions)
        {
            Queue<DriverOperation> opQueue = new Queue<DriverOperation>();

            int algoProcessMode = Convert.ToInt32(JobProcessEnum);
            AtSamC20Parameters.JobProcess = algoProcessMode;
            // Reset on every call so a true left by an earlier erase job does not carry into a job
            // with no erase.
            AtSamC20Parameters.EraseSecurityBit = false;

            if (type == ExecutionFlowType.Normal)
            {
                // The ID check is always first, so the device is connected and identified before
                // anything else runs.
                opQueue.Enqueue(new DriverOperation(DriverOperationType.PreRegion, PreRegionOperations[0], null));

                int algoJobProcessMode = Convert.ToInt32(JobBceProcessEnum);
                switch (algoJobProcessMode)
                {
                    case BceErase:
                    case BceEraseBlankCheck:
                    case BceEraseBlankCheckProgram:
                        opQueue.Enqueue(new DriverOperation(DriverOperationType.Erase, EraseOperation, null));
                        // Set only when an erase is queued, so later operations reading the shared
                        // parameters can tell that a chip erase was part of the job.
                        AtSamC20Parameters.EraseSecurityBit = true;
                        break;
                }

                switch (algoJobProcessMode)
                {
                    case BceBlankCheck:
                    case BceEraseBlankCheck:
                    case BceEraseBlankCheckProgram:
                        opQueue.Enqueue(new DriverOperation(DriverOperationType.BlockBlankCheck, null, new int[1] { 0 }));
                        break;
                }

                // Write and verify are queued only when region 0 is listed; a null list queues
                // neither, and any other process code also queues nothing here.
                if (enabledRegions != null && enabledRegions.Contains(0))
                {
                    switch (algoProcessMode)
                    {
                        case ProcessProgram:
                            opQueue.Enqueue(new DriverOperation(DriverOperationType.BlockWrite, null, new int[1] { 0 }));
                            opQueue.Enqueue(new DriverOperation(DriverOperationType.BlockVerify, null, new int[1] { 0 }));
                            break;
                        case ProcessVerify:
                            opQueue.Enqueue(new DriverOperation(DriverOperationType.BlockVerify, null, new int[1] { 0 }));
                            break;
                    }
                }
            }
            else if (type == ExecutionFlowType.Plugin)
            {
                // Bypass the algo mode and force internal verify flow!
                AtSamC20Parameters.JobProcess = ProcessInternalVerify;
                // The plugin flow forces process 255 and queues no erase or blank check, only the
                // ID check and a protocol check over the given regions.
                opQueue.Enqueue(new DriverOperation(DriverOperationType.PreRegion, PreRegionOperations[0], null));

                if (enabledRegions != null && enabledRegions.Length > 0)
                {
                    opQueue.Enqueue(new DriverOperation(DriverOperationType.RegionCheckProtocol, null, enabledRegions));
                }
                else
                {
                    // A null or empty region list is rejected here, because without it the plugin
                    // flow would have nothing to check.
                    throw new ViperException(ErrorCodes.InvalidParameters, "ConstructOperationQueue has been called without a region enabled.");
                }
            }

            // The User Row operation is queued whenever it is enabled and is always queued in the
            // plugin flow; both post-region operations are enqueued with type PreRegion.
            if (PostRegionOperations[0].Enabled || type == ExecutionFlowType.Plugin)
                opQueue.Enqueue(new DriverOperation(DriverOperationType.PreRegion, PostRegionOperations[0], null));
            // The security bit operation runs only when it is enabled, after the User Row
            // operation.
            if (PostRegionOperations[1].Enabled)
                opQueue.Enqueue(new DriverOperation(DriverOperationType.PreRegion, PostRegionOperations[1], null));

            // A flow type other than Normal or Plugin gets no ID check and contains only the
            // enabled post-region operations.
            return opQueue;
        }
    }
}
