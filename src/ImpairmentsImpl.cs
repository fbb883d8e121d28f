using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Source;

namespace Keysight.ModularInstruments.M9xxxSupport
{
    public class ImpairmentsImpl : IImpairments
    {
        public delegate void Changed();
        public event Changed ChangedEvent;

        /// <summary>
        /// Passed to every range check; this class never assigns it.
        /// </summary>
        public IErrorLog ErrorLog { get; set; }

        public void Reset()
        {
            Enabled = false;
            Ratio = 0;
            IOffset = 0.0;
            QOffset = 0.0;
            Skew = 0;
            QuadratureSkew = 0;
        }

        /// <summary>
        /// Allowed ranges are -50 to 50 for the offsets, -20 to 20 for quadrature skew and -10 to
        /// 10 for the gain ratio; Skew has no range check.
        /// </summary>
        internal static readonly PropertyLimits<double> MODULATION_IMPAIRMENT_IQ_OFFSET_LIMITS = new PropertyLimits<double>(-50, 50);
        internal static readonly PropertyLimits<double> MODULATION_IMPAIRMENT_IQ_QUAD_SKEW_LIMITS = new PropertyLimits<double>(-20, 20);
        internal static readonly PropertyLimits<double> MODULATION_IMPAIRMENT_IQ_GAIN_ERROR_LIMITS = new PropertyLimits<double>(-10, 10);

        private bool mEnabled = false;
        public bool Enabled 
        {
            get
            {
                return mEnabled;
            }
            set
            {
                SetAndNotifyIfChanged(ref mEnabled, value, mEnabled != value);
            }
        }

        private double mIOffset = 0.0;
        public double IOffset 
        { 
            get
            {
                return mIOffset;
            }
            set
            {
                MODULATION_IMPAIRMENT_IQ_OFFSET_LIMITS.CheckValidity(value, "IOffset", ErrorLog);
                SetAndNotifyIfChanged(ref mIOffset, value, mIOffset != value);
            }
        }

        private double mQOffset = 0.0;
        public double QOffset 
        {
            get
            {
                return mQOffset;
            }
            set
            {
                MODULATION_IMPAIRMENT_IQ_OFFSET_LIMITS.CheckValidity(value, "QOffset", ErrorLog);
                SetAndNotifyIfChanged(ref mQOffset, value, mQOffset != value);
            }
        }

        private double mRatio = 0;
        public double Ratio 
        {
            get
            {
                return mRatio;
            }
            set
            {
                MODULATION_IMPAIRMENT_IQ_GAIN_ERROR_LIMITS.CheckValidity(value, "Ratio", ErrorLog);

                SetAndNotifyIfChanged(ref mRatio, value, mRatio != value);
            }
        }

        private double mSkew = 0;
        public double Skew 
        {
            get
            {
                return mSkew;
            }
            set
            {
                SetAndNotifyIfChanged(ref mSkew, value, mSkew != value);
            }
        }

        private double mQuadratureSkew = 0;
        public double QuadratureSkew 
        {
            get
            {
                return mQuadratureSkew;
            }
            set
            {
                MODULATION_IMPAIRMENT_IQ_QUAD_SKEW_LIMITS.CheckValidity(value, "QuadratureSkew", ErrorLog);
                SetAndNotifyIfChanged(ref mQuadratureSkew, value, mQuadratureSkew != value);
            }
        }

        /// <summary>
        /// The changed flag is computed by the caller before var is assigned, because arguments are
        /// evaluated before the call. Setting NaN always counts as a change, since NaN != NaN is
        /// true.
        /// </summary>
        private void SetAndNotifyIfChanged<T>(ref T var, T val, bool changed)
        {
            var = val;
            if (changed && ChangedEvent != null)
            {
                ChangedEvent();
            }
        }
    }
}
