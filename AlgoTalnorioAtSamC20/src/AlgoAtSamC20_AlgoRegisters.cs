/*
 * Static constants for the NVM controller and DSU: base addresses, register offsets, command
 * values and bit masks. Each one is an expression-bodied property, so every read returns the same
 * literal. A register address is a base plus an offset. For example, NVMCTRL_BASE + NVM_STATUS
 * gives 0x41004018, the address that the write operation reads under NVM_STATUS_MSK.
 */
using DataIO.Logger;

namespace AlgoTalnorioAtSamC20
{
    public class AtSamRegisters
    {
        //Base addresses
        public static uint DSU_BASE => 0x41002000;

        /// <summary>
        /// The NVM register offsets below are added to this base.
        /// </summary>
        public static uint NVMCTRL_BASE => 0x41004000;

        //NVM_USER_ROW Mapping
        public static uint NVM_USER_ROW_LOW => 0x804000;
        public static uint NVM_USER_ROW_HIGH => 0x804004;

        //DSU Registers
        public static uint DSU_CTRL_STAT_ADDR => 0x41002000;
        /// <summary>
        /// DSU_BASE + 0x18; DSU_CTRL_STAT_ADDR equals DSU_BASE itself.
        /// </summary>
        public static uint DSU_DID_ADDR => 0x41002018;
    }

    public class AtSamRegisterOffset
    {
        //NVM Register
        public static uint NVM_CTRLA => 0x0;
        public static uint NVM_CTRLB => 0x4;
        public static uint NVM_INTFLAG => 0x14;
        public static uint NVM_STATUS => 0x18;
        public static uint NVM_ADDR => 0x1C;
        public static uint NVM_LOCK => 0x20;

        //DSU Register
        public static uint DSU_MIRROR_OFFSET => 0x100;
    }

    public class AtSamRegisterValues
    {
        /// <summary>
        /// Full words written to the CTRLA register; keep them as given.
        /// </summary>
        public static uint NVMCTRL_CTRLA_CMD_ER => 0x0000A502;
        public static uint NVMCTRL_CTRLA_CMD_WP => 0x0000A504;
        public static uint NVMCTRL_CTRLA_CMD_EAR => 0x0000A505;
        public static uint NVMCTRL_CTRLA_CMD_WAP => 0x0000A506;
        public static uint NVMCTRL_CTRLA_CMD_LR => 0x0000A540;
        public static uint NVMCTRL_CTRLA_CMD_UR => 0x0000A541;
        public static uint NVMCTRL_CTRLA_CMD_PBC => 0x0000A544;
        public static uint NVMCTRL_CTRLA_CMD_SSB => 0x0000A545;
        public static uint NVMCTRL_CTRLB_CACHEDIS => 0x40000;
        public static uint NVMCTRL_CTRLB_MANW => 0x80;
        public static uint NVMCTRL_INTFLAG_READY => 0x1;
        public static uint NVMCTRL_INTFLAG_ERROR => 0x2;
    }


    public class AtSamRegisterMask
    {
        //DSU Register Mask
        public static uint DSU_CTRL_CE => 0x00000010;
        public static uint DSU_STATUSA_DONE => 0x00000100;
        public static uint DSU_STATUSA_FAIL => 0x00000400;
        public static uint DSU_STATUSB_PROT => 0x00010000;
        public static uint DSU_STATUSB_DBGPRES => 0x00020000;

        /// <summary>
        /// Applied to the NVM_STATUS read in the write operation's BeginRange.
        /// </summary>
        public static uint NVM_STATUS_MSK => 0x0000011F;

        public static uint NVM_USER_ROW_PROTMASK_31_0 => 0x00000077;
        public static uint NVM_USER_ROW_PROTMASK_63_32 => 0xFFFF0000;
    }
}
