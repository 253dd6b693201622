/*
 * Provides a fixed set of chip vendors as static properties, each a DeviceManufacturer built from
 * a display name, a three-letter code and a numeric code. Callers read a property to get the
 * vendor object; this class does no lookup by code or name and gives no way to list the entries.
 * Some entries carry a Description attribute, and most build a new object on every read.
 */
using System.ComponentModel;
using DataIO.Viper.DriverInterface.Driver;

namespace AlgoFoundation
{
    /// <summary>
    /// A Class holding static definitions for the various Manufacturer of Semiconductor Devices.
    /// </summary>
    public class ManufacturerList
    {
        /// <summary>
        /// The Description text can be read through reflection on the property; only four entries
        /// in this class carry one.
        /// </summary>
        [Description("Not a real vendor - Custom Algo")]
        public static DeviceManufacturer Custom => new DeviceManufacturer("Custom", "CUS", 0x7E);
        
        /// <summary>
        /// Expression-bodied properties construct a new DeviceManufacturer on every read, so two
        /// reads return distinct objects with equal arguments.
        /// </summary>
        public static DeviceManufacturer Analog => new DeviceManufacturer("Analog", "AND", 0x270);
        public static DeviceManufacturer Atmel => new DeviceManufacturer("Atmel", "ATM", 0x69);
        /// <summary>
        /// Unlike the others, this entry is created once when the type is first used and returns
        /// the same object on every read.
        /// </summary>
        public static DeviceManufacturer Broadcom { get; } = new DeviceManufacturer("Broadcom", "BCM", 0x508C);
        public static DeviceManufacturer BarunElectronics => new DeviceManufacturer("BARUN ELECTRONICS", "BAT", 0x4F74);
        public static DeviceManufacturer Cypress => new DeviceManufacturer("Cypress", "CYP", 0x6C);

        /// <summary>
        /// Data I/O Corporation
        /// </summary>
        [Description("Data I/O Corporation")]
        public static DeviceManufacturer AlbeRo => new DeviceManufacturer("Data I/O", "DIO", 0x70);

        /// <summary>
        /// Greenliant
        /// </summary>
        [Description("Greenliant")]
        public static DeviceManufacturer Greenliant => new DeviceManufacturer("Greenliant", "GRL", 0x4802);
        
        /// <summary>
        /// Infineon Technolog.
        /// </summary>
        [Description("Infineon Technolog.")]
        public static DeviceManufacturer Infineon => new DeviceManufacturer("Infineon Technolog.", "IFN", 0xA2);
        
        public static DeviceManufacturer Kingston => new DeviceManufacturer("Kingston", "KIN", 0x1EB2);
        public static DeviceManufacturer Lattice => new DeviceManufacturer("Lattice", "LAT", 0x42);
        public static DeviceManufacturer Maxim => new DeviceManufacturer("MAXIM INTEGRATED", "MIP", 0x5096);
        public static DeviceManufacturer Microchip => new DeviceManufacturer("Microchip", "TALNORIO", 0x2C);
        public static DeviceManufacturer Micron => new DeviceManufacturer("Micron", "MTI", 0x79);
        public static DeviceManufacturer Nuvoton => new DeviceManufacturer("Nuvoton", "NUV", 0x41EC);
        public static DeviceManufacturer Nxp => new DeviceManufacturer("NXP Semiconductor", "NXP", 0x23D1);
        public static DeviceManufacturer Renesas => new DeviceManufacturer("Renesas", "RTC", 0xAA3);
        public static DeviceManufacturer Samsung => new DeviceManufacturer("Samsung", "SAM", 0x9A);
        public static DeviceManufacturer SanDisk => new DeviceManufacturer("SanDisk", "SDC", 0x62);
        public static DeviceManufacturer Semtech => new DeviceManufacturer("Semtech", "SEM", 0x1B54);
        public static DeviceManufacturer SiLab => new DeviceManufacturer("SILICON LAB", "SIU", 0x20D9);
        public static DeviceManufacturer SkHynix => new DeviceManufacturer("SK hynix", "SKH", 0x4E7D);
        public static DeviceManufacturer Socionext => new DeviceManufacturer("Socionext", "SOY", 0x50E9);
        public static DeviceManufacturer Spansion => new DeviceManufacturer("Spansion", "SPA", 0xCD9);
        public static DeviceManufacturer Stm => new DeviceManufacturer("STMicroelectronics", "STM", 0x9E);
        public static DeviceManufacturer TexasInstr => new DeviceManufacturer("TI", "TEX", 0x51);
        public static DeviceManufacturer Toshiba => new DeviceManufacturer("Toshiba", "TOS", 0x52);
        public static DeviceManufacturer Transcend => new DeviceManufacturer("Transcend", "TRA", 0x41EF);
        public static DeviceManufacturer ZHIXIN => new DeviceManufacturer("ZHIXIN", "ZHN", 0x5566);
        public static DeviceManufacturer SemiDrive => new DeviceManufacturer("SemiDrive", "SME", 0x565F);
    }
}
