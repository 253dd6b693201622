/*
 * Identifies a chip over SWD. It loads the byte code and waits for it to answer a two-stage
 * handshake, connects, and erases a secured chip if the options allow it. It then halts the CPU,
 * adjusts the clock on some chip types, and checks and records the chip's identity. The values it
 * reads (user row words, unique ID bytes and calibration word) are written into the shared
 * AlgoAtSamParameter object, where other steps holding the same object can read them. Run performs
 * these stages in a fixed order, and any failure raises a ViperException that stops the sequence.
 */
#define USE_LOGGER

using System.Collections.ObjectModel;
using AlgoBase;
using AlgoFoundation;
using AlgoPhy;
using AlgoSwd;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Logger;
using ViperExceptions;
using static AlgoSwdDesignTalnorioAtsamC2x.AlgoSwdDesignAtsamC2x;

namespace AlgoTalnorioAtSamC20
{
    [Serializable]
    public class AlgoAtSamC20IdCheck : IRun, IOperation
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        private readonly VhdlMB3_V03Api _api;
        /// <summary>
        /// Used for input (addresses, masks, chip type, options) and as the place where the
        /// identity results are stored.
        /// </summary>
        private AlgoAtSamParameter _params;
        private AlgoAtSamC20Data _swdAtSamC20Data;
        private bool _enabled = true;


        public AlgoAtSamC20IdCheck(VhdlMB3_V03Api api, AlgoAtSamParameter parameter, AlgoAtSamC20Data swdAtSamC20Data)
        {
            _api = api;
            _params = parameter;
            _swdAtSamC20Data = swdAtSamC20Data;
        }

        public void Run()
        {

            // The handshake below polls for status values that the loaded byte code is expected to
            // produce, so loading has to come first.
            MicroBlazeHandler.LoadByteCode(_params.AlgoSwdDesignAtSam, _api);

            HandshakeWithMbCodeAtStartup();

            // SWD Connection
            _api.MBWriteMemory(0, MbRegister.MB_COMMAND_WORD);
            // Clears the command word before the pins are set and the SWD connect begins.
            _api.MBReadMemory(MbRegister.MB_STATUS_WORD);

            // EX5 is driven high, the SWD pin in the power-up step's comments, while EX9 and EX17
            // stay low for the connect.
            _api.SetPin("EX5", true);
            _api.SetPin("EX9", false);
            _api.SetPin("EX17", false);

            // This code treats 1 as a connection error and 2 as a secured chip. Any other value,
            // including 0, goes straight on to halting the CPU.
            var connectStatus = _swdAtSamC20Data.ConnectSwd();

            if (connectStatus == 1)
                throw new ViperException(ErrorCodes.SwdConnectionError, " Error in ConnectSwd() ");

            if (connectStatus == 2)
            {
                Logger.Info(" SWD --- Chip is Secured ");
                // When EraseSecurityBit is set, a secured chip is chip-erased and the run
                // continues on the erased chip. Otherwise the run stops here.
                if (_params.EraseSecurityBit)
                {
                    Logger.Info(" SWD --- Chip ERASE !!  ");
                    ClearChipSecurity();
                }
                else
                {
                    throw new ViperException(ErrorCodes.SwdConnectionError, " Chip is Secured");
                }
            }

            _swdAtSamC20Data.HaltTheCpu();

            // Only ATSAMD20, ATSAMDx1 and ATSAMR21 targets get the OSC8M change, and other types
            // keep their clock. The change happens after the halt and before the SWD clock speed
            // is changed to SwdClockSpeed.
            if (_params.AlgoTypeAtSam == AlgoTypeAtSam.ATSAMD20 || _params.AlgoTypeAtSam == AlgoTypeAtSam.ATSAMDx1
                || _params.AlgoTypeAtSam == AlgoTypeAtSam.ATSAMR21)
                SetAtSamD2XCpuClock();

            _params.AlgoSwdDesignAtSam.SWD_SetClockSpeed(_params.SwdClockSpeed);

            // If CheckId finds an ID mismatch, it throws before the unique ID or the calibration
            // word is read.
            CheckId();

            GetChipUniqueId();

            GetNvmSoftwareCalibration();
        }

        /// <summary>
        /// Waits for the byte code's startup status, then sends command 15 and waits for a second
        /// status value. Each wait reads MB_STATUS_WORD at most ten times back to back with no
        /// delay, so a slow start fails at once instead of after a timeout.
        /// </summary>
        private void HandshakeWithMbCodeAtStartup()
        {
            var mbVer = _api.MBReadMemory(MbRegister.MB_DATA);

            for (int i = 0; i < 10; i++)
            {
                mbVer = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (mbVer == 0x120055AA)
                {
                    break;
                }
            }

            // The value is checked again after the loop, because the loop also ends after ten
            // misses.
            if (mbVer != 0x120055AA)
            {
                throw new ViperException(ErrorCodes.InitializationFailed, " MB - ByteCode did not start up. ");
            }

            _api.MBWriteMemory(15, MbRegister.MB_COMMAND_WORD);

            for (int i = 0; i < 10; i++)
            {
                mbVer = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (mbVer == 0x6700AA55)
                {
                    break;
                }
            }

            if (mbVer != 0x6700AA55)
            {
                throw new ViperException(ErrorCodes.InitializationFailed, " MB - ByteCode did not react to first initial handshake. ");
            }
        }

        /// <summary>
        /// Does a read-modify-write of OSC8M: bits 8 and 9 are cleared and bit 8 is set, and all
        /// other bits keep the value that was read. For example, 0x00000387 &amp; 0xFFFFFCFF gives
        /// 0x00000087, and adding 0x100 gives 0x00000187. The addition cannot carry because bit 8
        /// has just been cleared.
        /// </summary>
        private void SetAtSamD2XCpuClock()
        {
            uint read;

            // OSC8M register
            _params.AlgoSwdDesignAtSam.SWD_ReadMemSet(out read, 0x40000820, "OSC8M - Reg:");
            read = (read & 0xFFFFFCFF) + 0x100;

            _params.AlgoSwdDesignAtSam.SWD_WriteMemSet(0x40000820, read);

            // Reads the register back and compares it with the value written. A true result means
            // they did not match.
            var failed = _params.AlgoSwdDesignAtSam.SWD_CompareMemSet(0x40000820, read);

            if (failed)
                throw new ViperException(ErrorCodes.SwdConnectionError, " FAIL - Unable to set OSC8M clock divider.");
        }

        private void CheckId()
        {
            // Selects AP index 0 in the data object as well as on the debug port before any memory
            // read.
            _swdAtSamC20Data.setAP(0);

            _params.AlgoSwdDesignAtSam.SWD_Write32(SwdCommand.SWD_DP_SELECT_WR, 0); // Select the default AP (MEM-AP) index 0

            uint read;

            // Read CPUID
            _params.AlgoSwdDesignAtSam.SWD_ReadMemSet(out read, _params.NvicBaseAddress + SwdAddressOffset.CPUID_ADDR_OFFSET, "CPU ID");

            // Read Device ID register - DSU_DID
            uint chipDsuDid;
            // The masked chip value must equal DsuDid exactly. For example, chip 0x11001234 with
            // mask 0xFFFF0000 gives 0x11000000, which passes only if DsuDid is 0x11000000.
            _params.AlgoSwdDesignAtSam.SWD_ReadMemSet(out chipDsuDid, AtSamRegisters.DSU_DID_ADDR, "DSU DID");

            // Compare the chip id with the expected value
            if (!((chipDsuDid & _params.DsuDidMask) == _params.DsuDid))
            {
                throw new ViperException(ErrorCodes.IdCheckFailed,
                    $" Expected: {_params.DsuDid:X8} - From Chip: {chipDsuDid:X8} - Mask: {_params.DsuDidMask:X8} ");
            }

            // Both user row words are kept in _params for later steps. The user row step reads the
            // same two addresses itself when reporting status.
            _params.AlgoSwdDesignAtSam.SWD_ReadMemSet(out read, AtSamRegisters.NVM_USER_ROW_LOW, "USER ROW 1");
            _params.DeviceNvmUserRow1Value = read;
            _params.AlgoSwdDesignAtSam.SWD_ReadMemSet(out read, AtSamRegisters.NVM_USER_ROW_HIGH, "USER ROW 2");
            _params.DeviceNvmUserRow2Value = read;
        }

        /// <summary>
        /// Four 32-bit words from the configured serial number addresses fill ChipUniqueId bytes 0
        /// to 15 in order, so that array must hold at least 16 bytes.
        /// </summary>
        private void GetChipUniqueId()
        {
            uint read = 0;

            _params.AlgoSwdDesignAtSam.SWD_ReadMemSet(out read, _params.SerialNumberAddress1, "Serial Number 1");
            StoreUid(read, 0);
            _params.AlgoSwdDesignAtSam.SWD_ReadMemSet(out read, _params.SerialNumberAddress2, "Serial Number 2");
            StoreUid(read, 4);
            _params.AlgoSwdDesignAtSam.SWD_ReadMemSet(out read, _params.SerialNumberAddress3, "Serial Number 3");
            StoreUid(read, 8);
            _params.AlgoSwdDesignAtSam.SWD_ReadMemSet(out read, _params.SerialNumberAddress4, "Serial Number 4");
            StoreUid(read, 12);
        }
        private void GetNvmSoftwareCalibration()
        {
            uint read;
            _params.AlgoSwdDesignAtSam.SWD_ReadMemSet(out read, _params.NvmSoftwareCalibrationAddress, "Serial Number 1");
            // One word read from NvmSoftwareCalibrationAddress becomes NvmSwCalibrationValue.
            _params.NvmSwCalibrationValue = read;
        }

        /// <summary>
        /// Stores the word least significant byte first. For example, 0x12345678 at offset 4 puts
        /// 0x78, 0x56, 0x34 and 0x12 at indices 4 to 7.
        /// </summary>
        private void StoreUid(uint value, uint offset)
        {
            _params.ChipUniqueId[offset] = (byte)((value) & 255);
            _params.ChipUniqueId[offset + 1] = (byte)((value >> 8) & 255);
            _params.ChipUniqueId[offset + 2] = (byte)((value >> 16) & 255);
            _params.ChipUniqueId[offset + 3] = (byte)((value >> 24) & 255);
        }
        /// <summary>
        /// Writes the CE bit to the DSU register at the mirror offset, waits a fixed 300 ms, and
        /// then does a single comparison with no retry. The comparison checks the register under
        /// the FAIL and DONE mask against DONE, and a true result is treated as a failed erase.
        /// </summary>
        private void ClearChipSecurity()
        {
            _params.AlgoSwdDesignAtSam.SWD_WriteMemSet(AtSamRegisters.DSU_CTRL_STAT_ADDR + AtSamRegisterOffset.DSU_MIRROR_OFFSET,
                AtSamRegisterMask.DSU_CTRL_CE);

            Thread.Sleep(300);
            var failed = _params.AlgoSwdDesignAtSam.SWD_CompareMemSet(AtSamRegisters.DSU_CTRL_STAT_ADDR + AtSamRegisterOffset.DSU_MIRROR_OFFSET,
                AtSamRegisterMask.DSU_STATUSA_DONE, AtSamRegisterMask.DSU_STATUSA_FAIL | AtSamRegisterMask.DSU_STATUSA_DONE);

            if (failed)
                throw new ViperException(ErrorCodes.SwdConnectionError, " Failed to clear Security Bit. ");
        }

        #region IOperation

        /// <summary>
        /// Always reports success and adds no errors.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return true;
        }

        #endregion IOperation

        #region IConfiguration

        public bool Optional => false;

        public bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public string Name => "ID Check";

        public bool ModifiesDevice => false;

        public bool RunSerial => false;

        #endregion IConfiguration

        /// <summary>
        /// Test and the data and string accessors below return fixed values (false or null) and do
        /// not touch the chip.
        /// </summary>
        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }

        public byte[] GetData(byte[] dat)
        {
            return null;
        }

        public byte[] PutData(byte[] dat)
        {
            return null;
        }

        public string Get(string msg)
        {
            return null;
        }

        public string Put(string cmd)
        {
            return null;
        }
    }
}
