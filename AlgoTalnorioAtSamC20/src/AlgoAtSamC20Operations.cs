/*
 * Defines the flash blank check and the chip erase operations, both working through the shared
 * parameter object's SWD design. The framework calls BeginRange on the blank check with a slice
 * index, then BeginWrite and EndWrite for each slice. BeginWrite starts a DMA verify at the
 * computed flash offset, EndWrite waits for it, and RepeatData supplies 1024 bytes of 0xFF as the
 * expected pattern. The erase runs a chip erase and then checks the User Row values previously
 * read into the parameters. If any protection bit is cleared, it sets those bits back to 1,
 * verifies them, power-cycles the target and reruns the ID check.
 */
using AlgoPhy;
using AlgoSwd;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using System;
using System.Collections.ObjectModel;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.AlgoFrameworkEnhanced;
using AlgoFoundation;
using ViperExceptions;

namespace AlgoTalnorioAtSamC20
{
    [Serializable]
    public class AlgoAtSamC20BlankCheck : IRepeatDataV3
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        private AlgoAtSamParameter _params;
        /// <summary>
        /// Used as both the slice size and the offset step; the driver passes 1024.
        /// </summary>
        private long _pageSize;
        private uint _startOffset;
        private VhdlMB3_V03Api _api;
        /// <summary>
        /// Fixed 1024-byte pattern of 0xFF, the blank value of the flash region, returned by
        /// RepeatData; its size does not follow _pageSize.
        /// </summary>
        byte[] buffer;
        public AlgoAtSamC20BlankCheck(VhdlMB3_V03Api api, AlgoAtSamParameter parameters, long pageSize)
        {
            _params = parameters;
            _api = api;
            Enabled = true;
            _pageSize = pageSize;
            buffer = new byte[1024];
            // Fills every element with 0xFF, since a new byte array starts out all zeros.
            int count = 0;
            foreach (var b in buffer)
            {
                buffer[count] = 0xFF;
                count++;
            }
        }

        /// <summary>
        /// The DMA verify starts at _startOffset, so BeginRange must run first; a failed start
        /// throws BlankCheckFailed with the programmer's response text.
        /// </summary>
        public void BeginWrite(IMultiSlice slice)
        {
            MbApiResponse apiresp = _params.AlgoSwdDesignAtSam.SWD_StartVerifyBlockDma(_startOffset,
                (uint)slice.Length, _params.ApCswInitValue);
            if (apiresp.Fail)
            {
                throw new ViperException(ErrorCodes.BlankCheckFailed, apiresp.ResponseString);
            }
        }

        public void EndWrite(IMultiSlice slice)
        {
            // Waits for the verify started in BeginWrite with the same offset and length; any
            // mismatch or transfer failure is reported as BlankCheckFailed.
            MbApiResponse apiresp = _params.AlgoSwdDesignAtSam.SWD_WaitBlockDma(_startOffset, (uint)slice.Length, "Verify");
            if (apiresp.Fail)
            {
                throw new ViperException(ErrorCodes.BlankCheckFailed, apiresp.ResponseString);
            }
        }

        public bool Optional { get { return true; } }
        public bool Enabled { get; set; }

        public string Name { get { return "BlankCheck"; } }
        /// <summary>
        /// Reports that the check only reads flash and does not change it.
        /// </summary>
        public bool ModifiesDevice { get { return false; } }

        public long SliceSize
        {
            get { return _pageSize; }
        }

        /// <summary>
        /// Converts the slice index to a byte offset, e.g. index 3 with a 1024-byte page gives
        /// 3072.
        /// </summary>
        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            _startOffset = (uint)(startSliceIndex * _pageSize);
        }

        public void EndRange(int[] rangeCrc)
        {
        }

        public void EndRange()
        {
        }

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

        /// <summary>
        /// Always 1024; values assigned through the setter are dropped.
        /// </summary>
        public long RepeatLength
        {
            get
            {
                return 1024;
            }
            set
            {
            }
        }

        /// <summary>
        /// Returns the shared 0xFF buffer itself, not a copy; the setter ignores its value.
        /// </summary>
        public byte[] RepeatData
        {
            get
            {
                return buffer;
            }
            set
            {
            }
        }
    }

    [Serializable]
    public class AlgoAtSamC20Erase : IRun
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        private readonly VhdlMB3_V03Api _api;
        private AlgoAtSamParameter _params;
        private AlgoAtSamC20Data _swdAtSamC20Data;
        private IRun _powerDown;
        private IRun _powerUp;
        /// <summary>
        /// The ID check operation, rerun after a power cycle so the SWD link and device checks are
        /// set up again.
        /// </summary>
        private IRun _initIdCheck;

        public AlgoAtSamC20Erase(VhdlMB3_V03Api api, AlgoAtSamParameter parameter, AlgoAtSamC20Data swdAtSamC20Data,
            IRun powerDown, IRun powerUp, IRun init)
        {
            _api = api;
            _params = parameter;
            _swdAtSamC20Data = swdAtSamC20Data;
            _powerDown = powerDown;
            _powerUp = powerUp;
            _initIdCheck = init;
        }

        /// <summary>
        /// SWD_Erase gets EraseDelay (0x012C from Init); a true result aborts before the User Row
        /// is touched.
        /// </summary>
        public void Run()
        {
            bool result = _params.AlgoSwdDesignAtSam.SWD_Erase(_params.EraseDelay);
            if (result)
                throw new ViperException(ErrorCodes.EraseFlashError, "Failed to Erase the device !!! ");

            // Erasing the device does not reset NVM User Row
            // Check if user row readable_0 and readable_1 bits are enabled, 
            // then clear those bits here
            CheckAndClearProtection();

        }

        private void CheckAndClearProtection()
        {
            // A row counts as protected when any bit of its protection mask is 0 in the value read
            // from the device earlier.
            bool isProtectedR0 = !((_params.DeviceNvmUserRow1Value & AtSamRegisterMask.NVM_USER_ROW_PROTMASK_31_0)
                == AtSamRegisterMask.NVM_USER_ROW_PROTMASK_31_0);
            bool isProtectedR1 = !((_params.DeviceNvmUserRow2Value & AtSamRegisterMask.NVM_USER_ROW_PROTMASK_63_32)
                == AtSamRegisterMask.NVM_USER_ROW_PROTMASK_63_32);

            if (isProtectedR0 | isProtectedR1)
            {
                // Only the protection mask bits are set to 1; WriteUserRow keeps every other bit
                // from the device's current row.
                _swdAtSamC20Data.WriteUserRow(0xFFFFFFFF, 0xFFFFFFFF, AtSamRegisterMask.NVM_USER_ROW_PROTMASK_31_0,
                    AtSamRegisterMask.NVM_USER_ROW_PROTMASK_63_32);
                _swdAtSamC20Data.VerifyNvmUserRow(0xFFFFFFFF, 0xFFFFFFFF, AtSamRegisterMask.NVM_USER_ROW_PROTMASK_31_0,
                    AtSamRegisterMask.NVM_USER_ROW_PROTMASK_63_32);
                // After a power-down and power-up the core is no longer connected, so the ID check
                // must run again before any later operation in the queue.
                _powerDown.Run();
                _powerUp.Run();
                _initIdCheck.Run();
            }
        }

        public bool Validate(Collection<DriverValidationError> errors)
        {
            return true;
        }

        /// <summary>
        /// The erase cannot be skipped as optional, unlike the blank check.
        /// </summary>
        public bool Optional
        {
            get
            {
                return false;
            }
        }

        private bool _enabled = true;
        public bool Enabled
        {
            get
            {
                return _enabled;
            }

            set
            {
                _enabled = value;
            }
        }

        public string Name
        {
            get
            {
                return "Chip Erase";
            }
        }
        /// <summary>
        /// Tells the framework that running this operation changes the device.
        /// </summary>
        public bool ModifiesDevice { get { return true; } }

        public bool RunSerial { get { return false; } }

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
    }
}
