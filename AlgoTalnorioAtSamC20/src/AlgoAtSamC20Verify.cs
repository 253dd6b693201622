/*
 * Verifies programmed memory using block DMA on the programmer. BeginRange turns the starting
 * slice index into a byte offset, BeginWrite starts a verify DMA for a slice, and EndWrite waits
 * for it to finish. EndRange then compares the programmer's CRC with the first CRC supplied for
 * the range. Any failure raises VerifyError, and only the EndRange overload that takes CRCs is
 * supported.
 */
#define USE_LOGGER

using System.Collections.ObjectModel;
using AlgoFoundation;
using AlgoPhy;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

namespace AlgoTalnorioAtSamC20
{
    [Serializable]
    public class AlgoAtSamC20Verify : IConsumeDataV3
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        private AlgoAtSamParameter _params;
        /// <summary>
        /// Slice size in bytes. The constructor sets it from writePageSize through SliceSize.
        /// </summary>
        private long _pageSize = 0;
        private uint _startOffset = 0;
        private AlgoPhy.VhdlMB3_V03Api _api;

        private bool _enabled = true;

        public AlgoAtSamC20Verify(VhdlMB3_V03Api api, AlgoAtSamParameter parameters, long writePageSize)
        {
            _params = parameters;
            _api = api;
            SliceSize = writePageSize;
        }

        public string Name => "Verify";

        public bool ModifiesDevice => false;

        public long SliceSize
        {
            get => _pageSize;
            set => _pageSize = value;
        }

        #region IConsumeDataV3 Members

        public void BeginWrite(IMultiSlice slice)
        {
            // Starts the verify at _startOffset with the slice length and the AP CSW value. A
            // failed start reports the driver's response text.
            var res = _params.AlgoSwdDesignAtSam.SWD_StartVerifyBlockDma(_startOffset, (uint)slice.Length, _params.ApCswInitValue);
            if (res.Fail)
            {
                throw new ViperException(ErrorCodes.VerifyError, res.ResponseString);
            }
        }

        public void EndWrite(IMultiSlice slice)
        {
            // Pairs with BeginWrite for the same slice and uses the same offset and length.
            var res = _params.AlgoSwdDesignAtSam.SWD_WaitBlockDma(_startOffset, (uint)slice.Length, "Verify");
            if (res.Fail)
            {
                throw new ViperException(ErrorCodes.VerifyError, res.ResponseString);
            }
        }

        #endregion IConsumeDataV3 Members

        #region ISliceOperationV3 Members

        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            // For example, slice index 2 with 0x400-byte pages gives offset 0x800. The cast keeps
            // only the low 32 bits.
            _startOffset = (uint)(startSliceIndex * _pageSize);
        }

        public void EndRange(int[] rangeCrcs)
        {
            // GetCrcValue returns a uint and the CRC list holds ints, so the cast compares bit
            // patterns: 0xFFFFFFFF from the programmer equals -1 in rangeCrcs[0]. rangeCrcs needs
            // at least one entry, and only the first entry is checked.
            uint crc = _params.AlgoSwdDesignAtSam.GetCrcValue();
            if ((int)crc != rangeCrcs[0])
            {
                throw new ViperException(ErrorCodes.VerifyError, $"CRC32 mismatch - MB: 0x{crc:X8} - FW:0x{rangeCrcs[0]:X8}");
            }
        }

        #endregion ISliceOperationV3 Members

        #region ISliceOperation Members

        public void EndRange()
        {
            // Always throws, so callers have to use the EndRange overload that takes CRCs.
            throw new NotSupportedException();
        }

        #endregion ISliceOperation Members

        #region IOperation Members

        /// <summary>
        /// Always reports success and adds no errors.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return true;
        }

        #endregion IOperation Members

        #region IConfiguration Members

        public bool Optional => true;

        public bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public bool RunSerial => false;

        #endregion IConfiguration Members

        #region IConfiguration Members

        /// <summary>
        /// Test and the accessors below return fixed values and do nothing to the hardware.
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


        #endregion IConfiguration Members

        
    }
}
