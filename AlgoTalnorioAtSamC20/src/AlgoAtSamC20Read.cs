/*
 * Reads target memory through SWD block DMA as part of the slice-based data flow. BeginRange turns
 * the starting slice index into a byte offset, Read fills a slice's buffer from that offset, and
 * both EndRange overloads only write to the log. The read uses ApCswInitValue from the shared
 * parameters. A failed read raises ReadError carrying the driver's response text.
 */
#define USE_LOGGER

using AlgoFoundation;
using AlgoPhy;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using System.Collections.ObjectModel;
using ViperExceptions;

namespace AlgoTalnorioAtSamC20
{
    [Serializable]
    public class AlgoAtSamC20Read : IProduceDataV3
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        private AlgoPhy.VhdlMB3_V03Api _api;
        private AlgoAtSamParameter _params;
        /// <summary>
        /// Bytes per slice, shared with SliceSize. BeginRange uses it to turn a slice index into an
        /// address, so changing SliceSize affects later ranges.
        /// </summary>
        private long _pageSize;
        /// <summary>
        /// Set by BeginRange and used by Read without change.
        /// </summary>
        private uint _startOffset;

        public long SliceSize
        {
            get => _pageSize;
            set => _pageSize = value;
        }

        private bool _enabled = true;

        public AlgoAtSamC20Read(VhdlMB3_V03Api api, AlgoAtSamParameter parameters, long pageSize)
        {
            _api = api;
            _params = parameters;
            _pageSize = pageSize;
        }

        #region IProduceDataV3 Members

        public void Read(IMultiSlice dataSlice)
        {
            Logger.Info("   DUT{0}  ****   SWD Read **** - Read @ 0x{1:X} ", _params.DutId, _startOffset);

            Logger.Info("   DUT{0}  ****   SWD Read **** - Length:0x{1:X}, NumOfSlice:0x{2:X}, SliceOffset:{3:X} ",
                _params.DutId, dataSlice.Length, dataSlice.NumberOfSlices, dataSlice.SliceOffset);

            // The length is cast to int, so a slice length must fit in an int. The data is written
            // straight into dataSlice.Data.
            var res = _params.AlgoSwdDesignAtSam.SWD_ReadBlockDma(_startOffset, (int)dataSlice.Length, _params.ApCswInitValue, dataSlice.Data);
            if (res.Fail)
            {
                throw new ViperException(ErrorCodes.ReadError, res.ResponseString);
            }
        }

        #endregion IProduceDataV3 Members

        #region ISliceOperationV3 Members

        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            Logger.Info("   DUT{0}  ****   SWD Read **** - BeginRange ", _params.DutId);

            // For example, slice index 3 with 0x800-byte pages gives offset 0x1800. The cast keeps
            // only the low 32 bits of the product.
            _startOffset = (uint)(startSliceIndex * _pageSize);
        }

        /// <summary>
        /// The range CRCs are not used on the read path.
        /// </summary>
        public void EndRange(int[] rangeCrcs)
        {
            Logger.Info("   DUT{0}  ****   SWD Read CRC **** - EndRange ", _params.DutId);
        }

        #endregion ISliceOperationV3 Members

        #region ISliceOperation Members

        public void EndRange()
        {
            Logger.Info("   DUT{0}  ****   SWD Read **** - EndRange ", _params.DutId);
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

        public string Name => "Read";

        public bool ModifiesDevice => false;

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
