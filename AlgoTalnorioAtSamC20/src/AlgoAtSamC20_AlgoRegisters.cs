using DataIO.Logger;

namespace AlgoTalnorioAtSamC20
{
    public class AtSamRegisters
    {
        //Base addresses
        public static uint DSU_BASE => (uint)0x41002000;

        public static uint NVMCTRL_BASE => (uint)0x41004000;

        //NVM_USER_ROW Mapping
        public static uint NVM_USER_ROW_LOW => (uint)0x804000;
        public static uint NVM_USER_ROW_HIGH => (uint)0x804004;

        //DSU Registers
        public static uint DSU_CTRL_STAT_ADDR => (uint)0x41002000;
        public static uint DSU_DID_ADDR => (uint)0x41002018;
    }

    public class AtSamRegisterOffset
    {
        //NVM Register
        public static uint NVM_CTRLA => (uint)0x0;
        public static uint NVM_CTRLB => (uint)0x4;
        public static uint NVM_INTFLAG => (uint)0x14;
        public static uint NVM_STATUS => (uint)0x18;
        public static uint NVM_ADDR => (uint)0x1C;
        public static uint NVM_LOCK => (uint)0x20;

        //DSU Register
        public static uint DSU_MIRROR_OFFSET => (uint)0x100;
    }

    public class AtSamRegisterValues
    {
        public static uint NVMCTRL_CTRLA_CMD_ER => (uint)0x0000A502;
        public static uint NVMCTRL_CTRLA_CMD_WP => (uint)0x0000A504;
        public static uint NVMCTRL_CTRLA_CMD_EAR => (uint)0x0000A505;
        public static uint NVMCTRL_CTRLA_CMD_WAP => (uint)0x0000A506;
        public static uint NVMCTRL_CTRLA_CMD_LR => (uint)0x0000A540;
        public static uint NVMCTRL_CTRLA_CMD_UR => (uint)0x0000A541;
        public static uint NVMCTRL_CTRLA_CMD_PBC => (uint)0x0000A544;
        public static uint NVMCTRL_CTRLA_CMD_SSB => (uint)0x0000A545;
        public static uint NVMCTRL_CTRLB_CACHEDIS => (uint)0x40000;
        public static uint NVMCTRL_CTRLB_MANW => (uint)0x80;
        public static uint NVMCTRL_INTFLAG_READY => (uint)0x1;
        public static uint NVMCTRL_INTFLAG_ERROR => (uint)0x2;
    }


    public class AtSamRegisterMask
    {
        //DSU Register Mask
        public static uint DSU_CTRL_CE => (uint)0x00000010;
        public static uint DSU_STATUSA_DONE => (uint)0x00000100;
        public static uint DSU_STATUSA_FAIL => (uint)0x00000400;
        public static uint DSU_STATUSB_PROT => (uint)0x00010000;
        public static uint DSU_STATUSB_DBGPRES => (uint)0x00020000;

        public static uint NVM_STATUS_MSK => (uint)0x0000011F;

        public static uint NVM_USER_ROW_PROTMASK_31_0 => (uint)0x00000077;
        public static uint NVM_USER_ROW_PROTMASK_63_32 => (uint)0xFFFF0000;
    }
}
