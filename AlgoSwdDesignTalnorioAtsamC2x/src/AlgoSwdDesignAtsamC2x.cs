/*
 * Drives a command interface reached through _api, in which each operation writes its arguments
 * into fixed 32-bit register offsets and then writes a command code into MB_COMMAND_WORD.
 * WaitCommandExecution then polls until the command word reads back 0 and the status word settles.
 * Results are read back afterwards from MB_DATA or the PARAM registers. Most methods return true
 * to signal failure, meaning the status was nonzero or a masked compare did not match. Block DMA
 * writes and verifies are split into a Start call that returns at once and a later
 * SWD_WaitBlockDma call that collects the status, and every command reuses the same registers.
 */
using AlgoBase;
using AlgoSwdDesignTalnorioAtsamC2x.Properties;
using AlgoPhy;
using DataIO.Logger;
using System.Threading;
using System;

namespace AlgoSwdDesignTalnorioAtsamC2x;

public class AlgoSwdDesignAtsamC2x : IMicroBlaze
{
    protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

    private readonly VhdlMB3_V03Api _api;

    public AlgoSwdDesignAtsamC2x(VhdlMB3_V03Api api) => this._api = api;

    /// <summary>
    /// Command codes written to MB_COMMAND_WORD. This class sends only some of them, and the
    /// numbering has gaps, such as 15 and 18 through 31.
    /// </summary>
    private class MbCommands
    {
        public const uint SWD_WRITE = 1;
        public const uint SWD_READ = 2;
        public const uint SWD_COMPARE = 3;
        public const uint SWD_WRITE_BLK = 4;
        public const uint SWD_READ_BLK = 5;
        public const uint SWD_COMPARE_BLK = 6;
        public const uint SWD_WRITE_MEMSET = 7;
        public const uint SWD_READ_MEMSET = 8;
        public const uint SWD_COMPARE_MEMSET = 9;
        public const uint SWD_WRITE_CORE = 10;
        public const uint SWD_READ_CORE = 11;
        public const uint SWD_COMPARE_CORE = 12;
        public const uint SWD_WRITE_BLK_DBL = 13;
        public const uint SWD_DELAY = 14;
        public const uint SWD_INIT = 16;
        public const uint SWD_CHANGE_CLOCK = 17;
        public const uint SWD_VERIFY_DMA = 32;
        public const uint SWD_WRITE_DMA = 33;
        public const uint SWD_READ_DMA = 34;
        public const uint SWD_ERASE = 35;
    }

    /// <summary>
    /// Byte offsets into the register block passed to MBReadMemory and MBWriteMemory. The two
    /// HS_CODE values are not offsets and are not read or written by this class.
    /// </summary>
    public class MbRegister
    {
        public const uint MB_STATUS_WORD = 0x0;
        public const uint MB_COMMAND_WORD = 0x4;
        public const uint MB_DATA_LENGTH = 0x8;
        public const uint MB_ADDRESS = 0xC;
        public const uint MB_DATA = 0x10;
        public const uint MB_SPEED_PARAM = 0x14;
        public const uint MB_PAGE_SIZE = 0x18;
        public const uint MB_CSW_INIT = 0x1C;
        public const uint MB_CRC_VALUE = 0x20;
        public const uint MB_PARAM_A = 0x24;
        public const uint MB_PARAM_B = 0x28;
        public const uint MB_PARAM_C = 0x2c;
        public const uint MB_PARAM_D = 0x30;
        public const uint MB_PARAM_E = 0x34;
        public const uint MB_PARAM_F = 0x38;
        public const uint HS_CODE1 = 0x12006AAA;
        public const uint HS_CODE2 = 0x67007F55;
    }

    public byte[] GetByteCode() => Resources.SdkSwdDesignAtsamC2x;

    /// <summary>
    /// Reads the register directly, with no command posted and no wait.
    /// </summary>
    public uint GetCrcValue() => _api.MBReadMemory(MbRegister.MB_CRC_VALUE);

    /// <summary>
    /// Two-phase poll whose result is the status every public method interprets. Phase one waits
    /// for the command word to clear. Phase two waits for the status word to reach 0, 1 or 2.
    /// </summary>
    private uint WaitCommandExecution()
    {
        // Starts nonzero so that, if the loop never sees 0, the value is reported as a failure.
        uint retValue = 1;
        // Up to 100 back-to-back reads with no sleep.
        for (var i = 0; i < 100; i++)
        {
            retValue = _api.MBReadMemory(MbRegister.MB_COMMAND_WORD);
            if (retValue == 0)
                break;

        }

        if (retValue != 0)
        {
            Logger.Info(" !!! WaitCommandExecution - MB did not reset the CMD:{0:X} !!! ", retValue);
            // Returns the stuck command value itself, so any caller testing for nonzero sees a
            // failure.
            return retValue;
        }

        // Up to 10000 status reads before giving up.
        for (var i = 0; i < 10000; i++)
        {
            retValue = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);

            // Statuses 0, 1 and 2 are final. SWD_WaitBlockDma treats 0 as pass, 1 as a mismatch
            // and anything else as a timeout.
            if (retValue is 0 or 1 or 2)
                break;

            // The first 101 reads spin, then each later read sleeps at least 1 ms. A status that
            // never settles therefore costs about 9899 ms or more, and the last raw status is
            // returned.
            if (i > 100) Thread.Sleep(1);
        }

        return retValue;
    }

    /// <summary>
    /// Like the other bool methods here, returns true on failure and false on success.
    /// </summary>
    public bool MbDelay(uint clocks, uint delayMs)
    {
        _api.MBWriteMemory(clocks, MbRegister.MB_PARAM_A);
        _api.MBWriteMemory(delayMs, MbRegister.MB_PARAM_B);
        // The command word is written last because writing it starts the command, so the parameter
        // registers must already hold their values.
        _api.MBWriteMemory(MbCommands.SWD_DELAY, MbRegister.MB_COMMAND_WORD);
        var retValue = WaitCommandExecution();
        return retValue != 0;
    }

    public bool SwitchJtagToSwd()
    {
        _api.MBWriteMemory(MbCommands.SWD_INIT, MbRegister.MB_COMMAND_WORD);
        var retValue = WaitCommandExecution();
        return retValue != 0;
    }

    public bool SWD_SetClockSpeed(uint clock)
    {
        _api.MBWriteMemory(clock, MbRegister.MB_PARAM_A);
        _api.MBWriteMemory(MbCommands.SWD_CHANGE_CLOCK, MbRegister.MB_COMMAND_WORD);
        var retValue = WaitCommandExecution();
        return retValue != 0;
    }

    public bool SWD_Read32(uint reqPacket, out uint pReadData32, bool debug = false)
    {
        _api.MBWriteMemory(reqPacket, MbRegister.MB_PARAM_A);
        _api.MBWriteMemory(MbCommands.SWD_READ, MbRegister.MB_COMMAND_WORD);
        var retValue = WaitCommandExecution();
        // MB_DATA is read even when the status shows failure, so pReadData32 may hold a stale
        // value then.
        pReadData32 = _api.MBReadMemory(MbRegister.MB_DATA);
        if (debug)
            Logger.Info("SWD_Read32 - Status:{0:X} - Send CMD:{1:X8} - Return Value:{2:X8} ", retValue, reqPacket, pReadData32);

        return retValue != 0;
    }

    /// <summary>
    /// Returns true if the read command fails or if the masked values differ, and false only on a
    /// match. For example, read 0x12345678 with expected 0x12ABCDEF and mask 0xFF000000 gives
    /// 0x12000000 on both sides, so the result is false.
    /// </summary>
    public bool SWD_Compare32(uint reqPacket, uint pCompareData32, uint pCompareMask32)
    {
        _api.MBWriteMemory(reqPacket, MbRegister.MB_PARAM_A);
        _api.MBWriteMemory(MbCommands.SWD_READ, MbRegister.MB_COMMAND_WORD);
        var retValue = WaitCommandExecution();
        // On a failed read, MB_DATA is not consulted at all.
        if (retValue != 0) return true;

        var readData = _api.MBReadMemory(MbRegister.MB_DATA);

        return ((readData & pCompareMask32) != (pCompareData32 & pCompareMask32));
    }

    public bool SWD_Write32(uint reqPacket, uint dataPacket)
    {
        _api.MBWriteMemory(reqPacket, MbRegister.MB_PARAM_A);
        _api.MBWriteMemory(dataPacket, MbRegister.MB_PARAM_B);
        _api.MBWriteMemory(MbCommands.SWD_WRITE, MbRegister.MB_COMMAND_WORD);
        var retValue = WaitCommandExecution();
        return retValue != 0;
    }

    public bool SWD_Erase(uint delayValue)
    {
        _api.MBWriteMemory(delayValue, MbRegister.MB_PARAM_A);
        _api.MBWriteMemory(MbCommands.SWD_ERASE, MbRegister.MB_COMMAND_WORD);
        var retValue = WaitCommandExecution();
        return retValue != 0;

    }

    /// <summary>
    /// Only posts the command and returns a non-failing response at once. The outcome must be
    /// collected with SWD_WaitBlockDma.
    /// </summary>
    public MbApiResponse SWD_StartVerifyBlockDma(uint startAddress, uint length, uint cswValue)
    {
        var response = new MbApiResponse()
        { Fail = false, ResponseString = "Verify operation in progress" };

        _api.MBWriteMemory(startAddress, MbRegister.MB_ADDRESS);
        _api.MBWriteMemory(length, MbRegister.MB_DATA_LENGTH);
        _api.MBWriteMemory(cswValue, MbRegister.MB_CSW_INIT);
        _api.MBWriteMemory(MbCommands.SWD_VERIFY_DMA, MbRegister.MB_COMMAND_WORD);
        return response;
    }

    /// <summary>
    /// Same pattern as the verify start. The value passed as delayValue shares MB_PARAM_A with the
    /// single-word commands.
    /// </summary>
    public MbApiResponse SWD_StartWriteBlockDma(uint startAddress, uint length, uint pageSize, uint cswValue, uint delayValue)
    {
        var response = new MbApiResponse()
        { Fail = false, ResponseString = "Write operation in progress" };

        _api.MBWriteMemory(startAddress, MbRegister.MB_ADDRESS);
        _api.MBWriteMemory(length, MbRegister.MB_DATA_LENGTH);
        _api.MBWriteMemory(pageSize, MbRegister.MB_PAGE_SIZE);
        _api.MBWriteMemory(cswValue, MbRegister.MB_CSW_INIT);
        _api.MBWriteMemory(delayValue, MbRegister.MB_PARAM_A);
        _api.MBWriteMemory(MbCommands.SWD_WRITE_DMA, MbRegister.MB_COMMAND_WORD);
        return response;
    }

    /// <summary>
    /// Collects the result of a previously started DMA command. The operation text prefixes any
    /// failure message.
    /// </summary>
    public MbApiResponse SWD_WaitBlockDma(uint startAddress, uint length, string operation)
    {
        var response = new MbApiResponse()
        { Fail = true, ResponseString = "DMA Operation in Progress" };

        var retValue = WaitCommandExecution();
        if (retValue == 0)
        {

            response.ResponseString = "pass";
            response.Fail = false;
        }
        else if (retValue == 1)
        {
            // For a status of 1, PARAM_C through PARAM_F are read back for the message.
            var actual = _api.MBReadMemory(MbRegister.MB_PARAM_C);
            var expected = _api.MBReadMemory(MbRegister.MB_PARAM_D);
            var sramAddress = _api.MBReadMemory(MbRegister.MB_PARAM_E);
            var expectedMask = _api.MBReadMemory(MbRegister.MB_PARAM_F);

            response.ResponseString = $"{operation} Operation Fail - Expected:0x{expected:X8}, " +
                $"Actual:0x{actual:X8}, Address:0x{sramAddress:X8}, Mask:0x{expectedMask:X8}";
            response.Fail = true;

        }
        else
        {
            // Any other status, including a command word that never cleared, reads the same four
            // registers and reports a timeout.
            var actual = _api.MBReadMemory(MbRegister.MB_PARAM_C);
            var expected = _api.MBReadMemory(MbRegister.MB_PARAM_D);
            var sramAddress = _api.MBReadMemory(MbRegister.MB_PARAM_E);
            var expectedMask = _api.MBReadMemory(MbRegister.MB_PARAM_F);

            response.ResponseString = $"{operation} TimeOut Fail  - Expected:0x{expected:X8}, " +
                $"Actual:0x{actual:X8}, Address:0x{sramAddress:X8}, Mask:0x{expectedMask:X}";
            response.Fail = true;
        }

        return response;
    }

    /// <summary>
    /// Unlike the block write and verify, this posts the command, starts receiving into data, and
    /// waits all in one call.
    /// </summary>
    public MbApiResponse SWD_ReadBlockDma(uint startAddress, int length, uint cswValue, byte[] data)
    {
        var response = new MbApiResponse()
        { Fail = false, ResponseString = "Read operation in progress" };
        _api.MBWriteMemory(startAddress, MbRegister.MB_ADDRESS);
        _api.MBWriteMemory((uint)length, MbRegister.MB_DATA_LENGTH);
        _api.MBWriteMemory(cswValue, MbRegister.MB_CSW_INIT);
        _api.MBWriteMemory(MbCommands.SWD_READ_DMA, MbRegister.MB_COMMAND_WORD);
        // The host-side transfer is started after the command is posted but before waiting, so the
        // data can arrive while the command runs.
        _api.StartReadDmaTransfer(data, length);
        var retValue = WaitCommandExecution();
        if (retValue == 0)
        {
            response.ResponseString = "pass";
            response.Fail = false;
        }
        else if (retValue == 1)
        {
            response.ResponseString = "Read Fail";
            response.Fail = true;
        }
        else
        {
            // The raw status is included in the message to tell a timeout apart from the status-1
            // failure.
            response.ResponseString = $"Read TimeOut Fail - Value:0x{retValue:X}";
            response.Fail = true;
        }

        return response;
    }

    public bool SWD_ReadMemSet(out uint pReadData32, uint address, string str = " ")
    {
        _api.MBWriteMemory(address, MbRegister.MB_PARAM_A);
        _api.MBWriteMemory(MbCommands.SWD_READ_MEMSET, MbRegister.MB_COMMAND_WORD);
        var retValue = WaitCommandExecution();
        // As with SWD_Read32, MB_DATA is read regardless of the status.
        pReadData32 = _api.MBReadMemory(MbRegister.MB_DATA);
        return retValue != 0;
    }

    public bool SWD_WriteMemSet(uint address, uint data)
    {
        _api.MBWriteMemory(address, MbRegister.MB_PARAM_A);
        _api.MBWriteMemory(data, MbRegister.MB_PARAM_B);
        _api.MBWriteMemory(MbCommands.SWD_WRITE_MEMSET, MbRegister.MB_COMMAND_WORD);
        var retValue = WaitCommandExecution();
        return retValue != 0;
    }

    /// <summary>
    /// The default mask compares all 32 bits. The value of maxRetries is passed to MB_PARAM_D for
    /// the command to use.
    /// </summary>
    public bool SWD_CompareMemSet(uint address, uint expected, uint mask = 0xFFFF_FFFF, uint maxRetries = 0)
    {
        _api.MBWriteMemory(address, MbRegister.MB_PARAM_A);
        _api.MBWriteMemory(expected, MbRegister.MB_PARAM_B);
        _api.MBWriteMemory(mask, MbRegister.MB_PARAM_C);
        _api.MBWriteMemory(maxRetries, MbRegister.MB_PARAM_D);
        _api.MBWriteMemory(MbCommands.SWD_COMPARE_MEMSET, MbRegister.MB_COMMAND_WORD);
        var retValue = WaitCommandExecution();
        // A failed command counts as a mismatch without reading MB_DATA.
        if (retValue != 0) return true;

        var readData = _api.MBReadMemory(MbRegister.MB_DATA);

        // True means mismatch. With expected 0xA5, mask 0x0F and a read of 0x35, both sides mask
        // to 0x05, so the result is false.
        return ((expected & mask) != (readData & mask));
    }
}
