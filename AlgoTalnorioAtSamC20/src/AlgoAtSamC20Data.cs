/*
 * Holds the programmer API and the shared parameter object given by Init, and uses them to perform
 * the low-level SWD sequences the operations need: connecting to the debug port, halting and
 * resetting the core, and rewriting and checking the NVM User Row. ConnectSwd writes ProductId,
 * ApId and ApSelectInitVal back into the shared parameters. WriteUserRow merges new bits with
 * DeviceNvmUserRow1Value and DeviceNvmUserRow2Value, so those values must already hold the
 * device's current row when it is called. Init must run before any SWD method is used. The
 * remaining methods only format bytes for logs and device info.
 */
using AlgoPhy;
using AlgoSwd;
using DataIO.Logger;
using System.Text;
using AlgoFoundation;
using System;
using AlgoBase;
using ViperExceptions;

namespace AlgoTalnorioAtSamC20
{
    public class AlgoAtSamC20Data
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        /// <summary>
        /// Back-reference to the owning driver, set by the second constructor.
        /// </summary>
        public AlgoAtSamC20 Ref;

        private IAlgoFpgaApi _api;
        private AlgoAtSamParameter _params;

        public AlgoAtSamC20Data()
        {
        }

        public AlgoAtSamC20Data(AlgoAtSamC20 classRef) : this()
        {
            this.Ref = classRef;
        }

        /// <summary>
        /// Called from the driver's Init; both fields stay null until then.
        /// </summary>
        public void Init(IAlgoFpgaApi api, AlgoAtSamParameter parameter)
        {
            _api = api;
            _params = parameter;
        }

        /// <summary>
        /// Setup MBIST communication
        /// </summary>
        public UInt32 ConnectSwd()
        {
            // Returns 0 on success, 1 when the debug and system power-up acknowledge fails, and 2
            // when the DSU protection bit shows the chip is locked.
            uint ip;

            // The debug port must be switched to SWD before any SWD transaction below can succeed.
            _params.AlgoSwdDesignAtSam.SwitchJtagToSwd();

            bool result = _params.AlgoSwdDesignAtSam.SWD_Read32(
                SwdCommand.SWD_DP_IDCODE_RD, out ip, false);
            // The DP IDCODE read here is stored as ProductId.
            _params.ProductId = ip;

            // Requests debug and system power-up; the compare that follows checks the acknowledge
            // bits under the same mask.
            _params.AlgoSwdDesignAtSam.SWD_Write32(SwdCommand.SWD_DP_CTRLSTAT_WR,
                SwdRegisterBits.SWD_DP_CTRLSTAT_CSYSPWRUPREQ |
                SwdRegisterBits.SWD_DP_CTRLSTAT_CDBGPWRUPREQ |
                SwdRegisterBits.SWD_DP_CTRLSTAT_ORUNDETECT);

            // A true result from SWD_Compare32 is treated as failure here, so the connection stops
            // with code 1.
            result = _params.AlgoSwdDesignAtSam.SWD_Compare32(SwdCommand.SWD_DP_CTRLSTAT_RD,
                SwdRegisterBits.SWD_DP_CTRLSTAT_CSYSDBGPWRUP_MSK,
                SwdRegisterBits.SWD_DP_CTRLSTAT_CSYSDBGPWRUP_MSK);
            if (result)
            {
                Logger.Error(" SWD init error: Expected 0x{0:X8} ", SwdRegisterBits.SWD_DP_CTRLSTAT_CSYSDBGPWRUP_MSK);
                return 1;
            }
            // Select AP - AP Register RDBUFF, bank 0xF
            _params.AlgoSwdDesignAtSam.SWD_Write32(SwdCommand.SWD_DP_SELECT_WR, _params.ApSelectInitVal | 0xf0);

            // Access Port Identification register
            _params.AlgoSwdDesignAtSam.SWD_Read32(
                SwdCommand.SWD_AP_IDR_RD, out ip, false);

            // The SWD_AP_IDR_RD will be taken in the post value, therefore let's take the transaction
            // again using RDBUFF register. The value of desired register will be taken in the post
            // state value after this SWD_DP_RDBUFF_RD transaction.
            _params.AlgoSwdDesignAtSam.SWD_Read32(
                SwdCommand.SWD_DP_RDBUFF_RD, out ip, false);
            // ApId takes the RDBUFF value, which holds the result of the AP IDR read that came
            // before it.
            _params.ApId = ip;

            // Select AP - bank 0x0
            _params.AlgoSwdDesignAtSam.SWD_Write32(SwdCommand.SWD_DP_SELECT_WR,
                _params.ApSelectInitVal | 0);

            // CSW is set to ApCswInitValue (0x0300_0040 from Init) with 32-bit transfer size
            // added, before any memory access through the AP.
            _params.AlgoSwdDesignAtSam.SWD_Write32(SwdCommand.SWD_AP_CSW_WR,
                _params.ApCswInitValue | SwdRegisterBits.SWD_AP_CSW_32BIT);

            // Determine that chip is unlocked
            setAP(0);
            // setAP(0) has just reset ApSelectInitVal, so this SELECT write targets AP 0, bank 0.
            _params.AlgoSwdDesignAtSam.SWD_Write32(SwdCommand.SWD_DP_SELECT_WR,
                _params.ApSelectInitVal | 0);

            // Check if DSU .Status B PROT is enabled. Means Chip is Locked.
            result = _params.AlgoSwdDesignAtSam.SWD_CompareMemSet(
                AtSamRegisters.DSU_CTRL_STAT_ADDR + AtSamRegisterOffset.DSU_MIRROR_OFFSET,
                0,
                AtSamRegisterMask.DSU_STATUSB_PROT, 0);
            // A true compare means the PROT bit is set, so the chip is reported as locked.
            if (result)
                return 2;

            // We can now check Device ID register, DSU_DSU DID
            return 0;
        }

        /// <summary>
        /// Halt the CPU and then reset
        /// </summary>
        public UInt32 HaltTheCpu()
        {
            // Vector catch on core reset is set first, then debug is enabled and the core halted,
            // and only then is a system reset requested, so the core stops at reset instead of
            // running firmware; the method always returns 0.
            _params.AlgoSwdDesignAtSam.SWD_WriteMemSet(
            _params.NvicBaseAddress + SwdAddressOffset.DEMCR_ADDR_OFFSET,
            SwdRegisterBits.DEMCR_VC_CORERESET);

            _params.AlgoSwdDesignAtSam.SWD_WriteMemSet(
            _params.NvicBaseAddress + SwdAddressOffset.DHCSR_ADDR_OFFSET,
            SwdRegisterBits.DHCSR_C_DEBUGEN | SwdRegisterBits.DHCSR_C_HALT);

            _params.AlgoSwdDesignAtSam.SWD_WriteMemSet(
            _params.NvicBaseAddress + SwdAddressOffset.AIRCR_ADDR_OFFSET,
            SwdRegisterBits.AIRCR_SYSRESETREQ);

            // Minimum delay -> 14.1 ms
            _params.AlgoSwdDesignAtSam.MbDelay(8, 500);

            // Disable error interrupt - since RAM errors might occurs (Cache parity in simulation)
             _params.AlgoSwdDesignAtSam.SWD_WriteMemSet(
                AtSamRegisters.NVMCTRL_BASE + AtSamRegisterOffset.NVM_CTRLB,
                 AtSamRegisterValues.NVMCTRL_CTRLB_CACHEDIS | AtSamRegisterValues.NVMCTRL_CTRLB_MANW);

            return 0;
        }

        /// <summary>
        /// Puts the AP number in bits 31:24 of the SELECT value, e.g. ap = 1 gives 0x0100_0000; the
        /// whole value is replaced, so bank bits are cleared.
        /// </summary>
        public void setAP(byte ap)
        {
            _params.ApSelectInitVal = (UInt32)ap << 24;
        }

        /// <summary>
        /// Each new word is (data &amp; mask) | (device &amp; ~mask). For example, data 0x00000000,
        /// mask 0x0000000F and device value 0xFFFFFFFF give 0xFFFFFFF0, so only the masked bits
        /// change.
        /// </summary>
        public void WriteUserRow(uint dataUserRow1, uint dataUserRow2, uint maskUserRow1, uint maskUserRow2)
        {
            uint NvmUserRow1 = dataUserRow1 & maskUserRow1 | _params.DeviceNvmUserRow1Value & ~maskUserRow1;
            uint NvmUserRow2 = dataUserRow2 & maskUserRow2 | _params.DeviceNvmUserRow2Value & ~maskUserRow2;

            Logger.Info("   DUT{0} - New User Row [31-00]: 0x{1:X8} - [63-32]: 0x{2:X8} ",
                _params.DutId, NvmUserRow1, NvmUserRow2);

            // Clear NVM User Row
            _params.AlgoSwdDesignAtSam.SWD_WriteMemSet(
               AtSamRegisters.NVMCTRL_BASE + AtSamRegisterOffset.NVM_ADDR,
               AtSamRegisters.NVM_USER_ROW_LOW >> 1);
            _params.AlgoSwdDesignAtSam.SWD_WriteMemSet(
               AtSamRegisters.NVMCTRL_BASE + AtSamRegisterOffset.NVM_CTRLA,
               AtSamRegisterValues.NVMCTRL_CTRLA_CMD_EAR);
            // Waits up to 1000 for READY or ERROR; a true result is treated as failure and aborts
            // before anything is written.
            var result = _params.AlgoSwdDesignAtSam.SWD_CompareMemSet(
                   AtSamRegisters.NVMCTRL_BASE + AtSamRegisterOffset.NVM_INTFLAG,
                   AtSamRegisterValues.NVMCTRL_INTFLAG_READY,
                   AtSamRegisterValues.NVMCTRL_INTFLAG_READY |
                   AtSamRegisterValues.NVMCTRL_INTFLAG_ERROR, 1000);
            if (result)
                throw new ViperException(ErrorCodes.UnlockFlashError,
                    " Failed to clear User Row ");

            // Write the user row value
            _params.AlgoSwdDesignAtSam.SWD_WriteMemSet(AtSamRegisters.NVM_USER_ROW_LOW, NvmUserRow1);
            // Both words are written into the page buffer first; the write-page command below
            // commits them together.
            _params.AlgoSwdDesignAtSam.SWD_WriteMemSet(AtSamRegisters.NVM_USER_ROW_HIGH, NvmUserRow2);
            _params.AlgoSwdDesignAtSam.SWD_WriteMemSet(
               AtSamRegisters.NVMCTRL_BASE + AtSamRegisterOffset.NVM_CTRLA,
               AtSamRegisterValues.NVMCTRL_CTRLA_CMD_WAP);
            // Same check as after the clear; a failure here means the row has already been cleared
            // but the new values were not committed.
            result = _params.AlgoSwdDesignAtSam.SWD_CompareMemSet(
                   AtSamRegisters.NVMCTRL_BASE + AtSamRegisterOffset.NVM_INTFLAG,
                   AtSamRegisterValues.NVMCTRL_INTFLAG_READY,
                   AtSamRegisterValues.NVMCTRL_INTFLAG_READY |
                   AtSamRegisterValues.NVMCTRL_INTFLAG_ERROR, 1000);
            if (result)
                throw new ViperException(ErrorCodes.UnlockFlashError,
                    " Failed to set new User Row values ");
        }

        /// <summary>
        /// Only the bits set in each mask are compared, so with mask 0x0000000F a row read of
        /// 0xFFFFFFF5 matches data 0x00000005; the error text shows the full, unmasked expected
        /// value.
        /// </summary>
        public void VerifyNvmUserRow(uint dataUserRow1, uint dataUserRow2, uint maskUserRow1, uint maskUserRow2)
        {
            uint actualUserRowValue;

            _params.AlgoSwdDesignAtSam.SWD_ReadMemSet(out actualUserRowValue,
                AtSamRegisters.NVM_USER_ROW_LOW, "User Row 1");
            if (!((actualUserRowValue & maskUserRow1) == (dataUserRow1 & maskUserRow1)))
            {
                throw new ViperException(ErrorCodes.VerifyFailed, string.Format(
                    "User Row [31:0] - Expected: 0x{0:X8} - Actual: 0x{1:X8} ",
                    dataUserRow1, actualUserRowValue));
            }

            _params.AlgoSwdDesignAtSam.SWD_ReadMemSet(out actualUserRowValue,
                AtSamRegisters.NVM_USER_ROW_HIGH, "User Row 2");
            if (!((actualUserRowValue & maskUserRow2) == (dataUserRow2 & maskUserRow2)))
            {
                throw new ViperException(ErrorCodes.VerifyFailed, string.Format(
                    "User Row [63:32] - Expected: 0x{0:X8} - Actual: 0x{1:X8} ",
                    dataUserRow2, actualUserRowValue));
            }
        }

        /// <summary>
        /// Each byte is written as a space followed by two hex digits, e.g. {0x01, 0xFF} gives " 01
        /// FF"; an empty array gives "" and a null array throws in the foreach.
        /// </summary>
        public string ConvertByteToString(byte[] buffer)
        {
            StringBuilder stringResult = new StringBuilder();
            foreach (byte elem in buffer)
            {
                stringResult.Append(string.Format(" {0:X2}", elem));
            }

            return stringResult.ToString();
        }

        /// <summary>
        /// Returns bits 7:0, e.g. 0x1234 gives 0x34.
        /// </summary>
        public byte LowByte(long value)
        {
            return (byte)(value & 0xFF);
        }

        /// <summary>
        /// Returns bits 15:8, e.g. 0x1234 gives 0x12.
        /// </summary>
        public byte SecondByte(long value)
        {
            return (byte)((value >> 8) & 0xFF);
        }

        /// <summary>
        /// A null buffer logs only startText; otherwise each byte is appended as two hex digits
        /// followed by a space.
        /// </summary>
        public void WriteBufferToLogFile(string startText, byte[] buffer)
        {
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append(startText);
            if (buffer != null)
            {
                foreach (byte b in buffer)
                {
                    strBuilder.Append(string.Format("{0:X2} ", b));
                }
            }
            Logger.Info(strBuilder.ToString());
        }
    }
}
