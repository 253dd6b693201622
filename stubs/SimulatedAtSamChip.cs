/*
 * Stand-in for the ATSAM target chip on the programmer (a device that can't be had here): its SW-DP
 * and MEM-AP, the DSU, NVMCTRL and NVM user row registers that the algos use, other memory words
 * (serial number, calibration, core registers) and the flash. The chip's DSU DID, AP ID, user row,
 * secured state and memory words are settings, which the example and the tests set as input.
 */
using AlgoSwd;

namespace AlgoPhy
{
    public class SimulatedAtSamChip
    {
        private const uint IdCode = 0x0BC1_1477; // SW-DP IDCODE of a Cortex-M0+

        private const uint DsuStatus = 0x4100_2100, DsuDid = 0x4100_2018, NvmCtrlA = 0x4100_4000, NvmIntFlag = 0x4100_4014,
            NvmStatus = 0x4100_4018, UserRowLow = 0x80_4000, UserRowHigh = 0x80_4004;

        private const uint CmdEraseUserRow = 0xA505, CmdWriteUserRow = 0xA506, CmdSetSecurityBit = 0xA545;

        private uint _ctrlStat, _select, _posted;
        private bool _dsuDone;
        private uint[] _pageBuffer = { 0xFFFF_FFFF, 0xFFFF_FFFF };

        public SimulatedAtSamChip(long flashSize)
        {
            Flash = new byte[flashSize];
            EraseFlash();
        }

        public uint Did { get; set; }
        public uint ApId { get; set; }
        public uint UserRow1 { get; set; }
        public uint UserRow2 { get; set; }
        public bool Secured { get; set; }
        public byte[] Flash { get; }
        public Dictionary<uint, uint> Words { get; } = new Dictionary<uint, uint>();

        public void EraseFlash() => Array.Fill(Flash, (byte)0xFF);

        /// <summary>Programming only clears bits, as flash does.</summary>
        public void Program(int address, byte[] data, int length)
        {
            for (int i = 0; i < length; i++)
                Flash[address + i] &= data[i];
        }

        public uint SwdRead(uint request)
        {
            uint register = (request >> 1) & 0xC;
            if ((request & 2) == 0)
                return register switch { 0x0 => IdCode, 0x4 => _ctrlStat, 0xC => _posted, _ => 0 };

            // AP reads are posted: the value read comes with the next AP or RDBUFF read.
            uint previous = _posted;
            _posted = ((_select & 0xF0) | register) == 0xFC ? ApId : 0;
            return previous;
        }

        public void SwdWrite(uint request, uint data)
        {
            uint register = (request >> 1) & 0xC;
            if ((request & 2) != 0)
                return;

            if (register == 0x4)
            {
                // Each power-up request is acknowledged in the bit above it.
                _ctrlStat = data | ((data & (SwdRegisterBits.SWD_DP_CTRLSTAT_CSYSPWRUPREQ | SwdRegisterBits.SWD_DP_CTRLSTAT_CDBGPWRUPREQ)) << 1);
            }
            else if (register == 0x8)
            {
                _select = data;
            }
        }

        public uint ReadWord(uint address) => address switch
        {
            DsuStatus => (_dsuDone ? 0x100u : 0) | (Secured ? 0x1_0000u : 0), // STATUSA.DONE, STATUSB.PROT
            DsuDid => Did,
            NvmIntFlag => 1, // READY: every NVM command completes at once
            NvmStatus => Secured ? 0x100u : 0, // STATUS.SB
            UserRowLow => UserRow1,
            UserRowHigh => UserRow2,
            _ => Words.GetValueOrDefault(address),
        };

        public void WriteWord(uint address, uint value)
        {
            switch (address)
            {
                case DsuStatus when (value & 0x10) != 0: // CTRL.CE: chip erase, which also clears the protection
                    EraseFlash();
                    Secured = false;
                    _dsuDone = true;
                    break;
                case NvmCtrlA when value == CmdEraseUserRow:
                    UserRow1 = UserRow2 = 0xFFFF_FFFF;
                    break;
                case NvmCtrlA when value == CmdWriteUserRow:
                    UserRow1 &= _pageBuffer[0];
                    UserRow2 &= _pageBuffer[1];
                    _pageBuffer = new[] { 0xFFFF_FFFF, 0xFFFF_FFFF };
                    break;
                case NvmCtrlA when value == CmdSetSecurityBit:
                    Secured = true;
                    break;
                case UserRowLow:
                    _pageBuffer[0] = value;
                    break;
                case UserRowHigh:
                    _pageBuffer[1] = value;
                    break;
                default:
                    Words[address] = value;
                    break;
            }
        }
    }
}
