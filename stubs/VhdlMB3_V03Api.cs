/*
 * Stand-in for the programmer's FPGA with its MicroBlaze (a device that can't be had here). Pins and
 * supplies are kept as state. The MicroBlaze program is simulated: once a design's bytecode is
 * loaded it answers the start-up handshake and executes the mailbox commands of the SWD design
 * against the simulated target chip; the data of a DMA command arrives by StartWriteDmaTransfer
 * (write, verify) or leaves by StartReadDmaTransfer (read).
 */
using System.IO.Hashing;
using AlgoBase;

namespace AlgoPhy
{
    public class VhdlMB3_V03Api : IAlgoFpgaApi
    {
        // Mailbox words of the SWD design.
        private const uint Status = 0x0, Command = 0x4, DataLength = 0x8, Address = 0xC, Data = 0x10, CrcValue = 0x20,
            ParamA = 0x24, ParamB = 0x28, ParamC = 0x2C, ParamD = 0x30, ParamE = 0x34, ParamF = 0x38;

        // Commands of the SWD design; 15 is the start-up handshake.
        private const uint SwdWrite = 1, SwdRead = 2, WriteMemSet = 7, ReadMemSet = 8, CompareMemSet = 9, Delay = 14,
            Handshake = 15, SwdInit = 16, ChangeClock = 17, VerifyDma = 32, WriteDma = 33, ReadDma = 34, Erase = 35;

        private const uint StartUpCode = 0x120055AA, HandshakeCode = 0x6700AA55;

        private readonly Dictionary<uint, uint> _mailbox = new Dictionary<uint, uint>();
        private bool _running;

        public VhdlMB3_V03Api(SimulatedAtSamChip chip) => Chip = chip;

        public SimulatedAtSamChip Chip { get; }
        public Dictionary<string, bool> Pins { get; } = new Dictionary<string, bool>();
        public float VccVoltage { get; private set; }
        public float VioVoltage { get; private set; }

        // The target answers on SWD while it is supplied and the SWD pin (EX5) is driven.
        private bool TargetAnswers => VccVoltage > 0 && VioVoltage > 0 && Pins.GetValueOrDefault("EX5");

        public void SetPin(string pin, bool on) => Pins[pin] = on;

        public void VccPowerUp(float volts) => VccVoltage = volts;

        public void VioPowerUp(float volts) => VioVoltage = volts;

        public void VccPowerDown() => VccVoltage = 0;

        public void VioPowerDown() => VioVoltage = 0;

        /// <summary>Holding the MicroBlaze in reset stops its program until a design is loaded again.</summary>
        public void MBControl(MBControlE control, bool on)
        {
            if (on)
            {
                _running = false;
                _mailbox.Clear();
            }
        }

        public void LoadByteCode(byte[] byteCode)
        {
            _mailbox.Clear();
            _running = byteCode != null;
            if (_running)
                _mailbox[Status] = StartUpCode;
        }

        public uint MBReadMemory(uint address) => _mailbox.GetValueOrDefault(address);

        public void MBWriteMemory(uint value, uint address)
        {
            _mailbox[address] = value;
            if (address == Command && value != 0 && _running)
                Execute(value);
        }

        /// <summary>Streams the data of the pending write or verify DMA command to the MicroBlaze.</summary>
        public void StartWriteDmaTransfer(byte[] data)
        {
            uint command = MBReadMemory(Command);
            if (command != WriteDma && command != VerifyDma)
                return;

            int address = (int)MBReadMemory(Address);
            int length = (int)MBReadMemory(DataLength);
            if (command == WriteDma)
                Chip.Program(address, data, length);

            // The CRC covers the flash range that the command went over, as the chip holds it now.
            _mailbox[CrcValue] = Crc32.HashToUInt32(Chip.Flash.AsSpan(address, length));

            for (int i = 0; command == VerifyDma && i < length; i += 4)
            {
                uint actual = BitConverter.ToUInt32(Chip.Flash, address + i);
                uint expected = BitConverter.ToUInt32(data, i);
                if (actual != expected)
                {
                    Fail(actual, expected, (uint)(address + i), 0xFFFF_FFFF);
                    return;
                }
            }

            Done(0);
        }

        /// <summary>Hands the flash bytes of the pending read DMA command to the host's buffer.</summary>
        public void StartReadDmaTransfer(byte[] data, int length)
        {
            if (MBReadMemory(Command) != ReadDma)
                return;

            Array.Copy(Chip.Flash, MBReadMemory(Address), data, 0, length);
            Done(0);
        }

        private void Execute(uint command)
        {
            if (command == Handshake)
            {
                Done(HandshakeCode);
                return;
            }

            if (!TargetAnswers)
            {
                Done(1);
                return;
            }

            uint a = MBReadMemory(ParamA), b = MBReadMemory(ParamB);
            switch (command)
            {
                case SwdInit:
                case ChangeClock:
                case Delay:
                    break;
                case SwdRead:
                    _mailbox[Data] = Chip.SwdRead(a);
                    break;
                case SwdWrite:
                    Chip.SwdWrite(a, b);
                    break;
                case ReadMemSet:
                    _mailbox[Data] = Chip.ReadWord(a);
                    break;
                case WriteMemSet:
                    Chip.WriteWord(a, b);
                    break;
                case CompareMemSet:
                    uint actual = Chip.ReadWord(a), mask = MBReadMemory(ParamC);
                    _mailbox[Data] = actual;
                    if ((actual & mask) != (b & mask))
                    {
                        Fail(actual, b, a, mask);
                        return;
                    }
                    break;
                case Erase:
                    Chip.EraseFlash();
                    break;
                case WriteDma:
                case VerifyDma:
                case ReadDma:
                    return; // done when its data has been transferred
                default:
                    Done(1);
                    return;
            }

            Done(0);
        }

        private void Fail(uint actual, uint expected, uint address, uint mask)
        {
            _mailbox[ParamC] = actual;
            _mailbox[ParamD] = expected;
            _mailbox[ParamE] = address;
            _mailbox[ParamF] = mask;
            Done(1);
        }

        private void Done(uint status)
        {
            _mailbox[Status] = status;
            _mailbox[Command] = 0;
        }
    }

    /// <summary>The outcome of a MicroBlaze command as the SWD design reports it.</summary>
    public class MbApiResponse
    {
        public bool Fail { get; set; }
        public string ResponseString { get; set; }
    }
}
