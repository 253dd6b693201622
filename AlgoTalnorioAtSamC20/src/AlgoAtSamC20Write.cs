/*
 * Programs one flash region through the SWD design object held in the shared parameter set, then
 * checks the result by CRC. The host calls BeginRange first, which stores the byte offset of the
 * first slice and stops if the masked NVM status compare comes back true. Each slice then goes
 * through BeginWrite, which starts a DMA block write, and EndWrite, which waits for it; both use
 * that stored offset and the slice length. EndRange with CRCs compares the design's CRC with the
 * first expected value. Any failed response is raised as a ViperException.
 */
using System;
using System.Collections.ObjectModel;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Logger;
using ViperExceptions;
using AlgoPhy;
using AlgoFoundation;

namespace AlgoTalnorioAtSamC20
{
    /// <summary>
    /// Each device Init registers this as a flash operation with a slice size of 1024, sharing one
    /// parameter object with the blank-check, read and verify operations.
    /// </summary>
    [Serializable]
    public class AlgoAtSamC20Write : IConsumeDataV3
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        private readonly System.Diagnostics.Stopwatch _timer;

        private AlgoAtSamParameter _params;
        private VhdlMB3_V03Api _api;
        // variables

        private uint _startOffset;
        private bool _enabled = true;      // required

        public AlgoAtSamC20Write(VhdlMB3_V03Api api, AlgoAtSamParameter parameters, long writePageSize)
        {
            _params = parameters;
            _api = api;
            _timer = new System.Diagnostics.Stopwatch();
            // SliceSize is what BeginRange multiplies by the slice index to get a byte offset.
            SliceSize = writePageSize;
        }

        // Slice Size
        public long SliceSize { get; set; } // required

        #region IMemoryOperation Implementation
        // IMemoryOperation implementation
        public bool Optional => true;

        // Enable or Disable the operation
        public bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        // The name of the operations. On the ModuleLevel tab, each operation will be shown in separate column.
        public string Name => "Program";
        // Tells the system whether or not operation modifies the device. If True, then the operation is embedded in a transaction to support rollback capabilities in the case of error.
        public bool ModifiesDevice => true;

        public bool RunSerial => false;
        #endregion

        #region IConsumeDataV3 members

        public void BeginWrite(IMultiSlice slice)
        {
            // The page size, CSW value and delay come from the parameters; the shown Init methods
            // set 64 and 100 for size and delay.
            var rsp = _params.AlgoSwdDesignAtSam.SWD_StartWriteBlockDma(_startOffset, (uint)slice.Length,
                _params.ProgPageSize, _params.ApCswInitValue, _params.ProgDelay);
            if (rsp.Fail)
            {
                throw new ViperException(ErrorCodes.ProgramFailed, rsp.ResponseString);
            }
        }

        public void EndWrite(IMultiSlice slice)
        {
            // Must get the same offset and length as the matching BeginWrite call.
            var response = _params.AlgoSwdDesignAtSam.SWD_WaitBlockDma(_startOffset, (uint)slice.Length, "Programming");
            if (response.Fail)
                throw new ViperException(ErrorCodes.ProgramFailed, response.ResponseString);
        }

        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            // For example, slice index 3 with SliceSize 1024 gives 3072; the cast to uint drops
            // any bits above 32.
            _startOffset = (uint)(startSliceIndex * SliceSize);
            // Reads NVMCTRL_BASE + NVM_STATUS, which is 0x41004018, under mask 0x11F; a true
            // result ends the range before any write is started.
            bool isDeviceProtected = _params.AlgoSwdDesignAtSam.SWD_CompareMemSet(AtSamRegisters.NVMCTRL_BASE + AtSamRegisterOffset.NVM_STATUS, 
                                                                                    0x00, AtSamRegisterMask.NVM_STATUS_MSK, 
                                                                                    0x00);
            if (isDeviceProtected)
            {
                Logger.Error(string.Format(" SWD init error: Device Protected 0x{0:X8} ", AtSamRegisterMask.DSU_STATUSB_PROT));
                throw new ViperException(ErrorCodes.VerifyFailed, "NVM_STATUS check failed - ");
            }
        }

        public void EndRange(int[] rangeCrcs)
        {
            UInt32 crc = _params.AlgoSwdDesignAtSam.GetCrcValue();
            // Only element 0 is checked, so an empty array throws. The cast keeps the bits, so a
            // CRC of 0xFFFFFFFF matches -1.
            if ((int)crc != rangeCrcs[0])
            {
                throw new ViperException(ErrorCodes.VerifyFailed, string.Format("CRC32 mismatch - MB: 0x{0:X8} - FW:0x{1:X8}", crc, rangeCrcs[0]));
            }
        }

        #endregion

        #region IConsumeData members

        /// <summary>
        /// This overload does nothing; CRC checking happens only in the overload that takes CRCs.
        /// </summary>
        public void EndRange() { }

        /// <summary>
        /// Returns false and adds nothing to errors; Test, Get and Put below are stubs in the same
        /// way.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }

        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }

        public string Get(string msg)
        {
            return null;
        }

        public string Put(string cmd)
        {
            return null;
        }

        #endregion
    }
}
