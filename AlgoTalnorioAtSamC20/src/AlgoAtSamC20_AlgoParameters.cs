using AlgoPhy;
using AlgoSwd;
using AlgoSwdDesignTalnorioAtsamC2x;

namespace AlgoTalnorioAtSamC20
{
    public enum AlgoTypeAtSam
    {
        [System.ComponentModel.Description("ATSAMC2x")]
        ATSAMC2x = 1,

        [System.ComponentModel.Description("ATSAMD2x")]
        ATSAMD20 = 2,

        [System.ComponentModel.Description("ATSAMDAx")]
        ATSAMDx1 = 3,

        [System.ComponentModel.Description("ATSAMR21")]
        ATSAMR21 = 4,
    }

    [System.Serializable]
    public class AlgoAtSamParameter : SwdParameters
    {
        /*
         *  The AlgoAtSamParameter class should store all parameters required by all smaller Algo classes
         *  (i.e. any class of type IConsumeData or IRun).
         *  
         *  To avoid complicated constructors and issues related to construction at different times (i.e., constructing 
         *  a AlgoAtSamParameter object does not immediately initialize required classes), set the object's fields 
         *  in the order that the components will be run.
         * 
         *  Constants should be near the top of this file on their own.
         */


        public AlgoSwdDesignAtsamC2x AlgoSwdDesignAtSam;
        public AlgoTypeAtSam AlgoTypeAtSam;


        public uint SwdClockSpeed;
        public bool EraseSecurityBit;
        public uint EraseDelay;
        public uint ProgDelay;
        public uint ProgPageSize;
        public uint DsuDid;
        public uint DsuDidMask;

        public uint OptionBytesStartAddress { get; set; }

        public uint SerialNumberAddress1;
        public uint SerialNumberAddress2;
        public uint SerialNumberAddress3;
        public uint SerialNumberAddress4;
        public uint NvmSoftwareCalibrationAddress;

        public uint ProductId;
        public uint ApId;

        public uint DeviceNvmUserRow1Value;
        public uint DeviceNvmUserRow2Value;

        public byte[] ChipUniqueId;
        public uint NvmSwCalibrationValue;

        public AlgoAtSamParameter()
        {
            //Required for IConsumeDataV3
            AlgoSwdDesignAtSam = null;


            // Other intialization
            SwdClockSpeed = 4_000_000;
            EraseSecurityBit = false;
            EraseDelay = 200;
            ProgDelay = 100;
            ProgPageSize = 64;
            OptionBytesStartAddress = 0x1FFFF800;

            ChipUniqueId = new byte[16];
        }
    }
}
