using Keysight.ModularInstruments.Source;
using Keysight.ModularInstruments.Core.Recording;
using Keysight.ModularInstruments.Core.Utility;




namespace Keysight.ModularInstruments.M9xxxSupport
{
    public class DCAlignments : IDCAlignments
    {
        //
        // fields
        //
        private double mTemperature;
        private double mIOffset;
        private double mQOffset;
        private double mGainRatio;
        private double mQuadrature;
        public delegate void Changed();
        public event Changed ChangedEvent;

        //
        // methods
        //
        public void Reset()
        {
            // Each assignment goes through its setter, so Reset can raise ChangedEvent up to five
            // times, once per value that differs from its default.
            IOffset    = 0.0;
            QOffset    = 0.0;
            GainRatio  = 1.0;
            Quadrature = 0.0;
            // -1.0 is the temperature default, unlike the zero offsets.
            Temperature = -1.0;
        }

        public double Temperature
        { 
            get { return mTemperature;  }   
            set { SetAndNotifyIfChanged(ref mTemperature, value, mTemperature != value); }
        }
        
        public double IOffset
        {
            get { return mIOffset;  }   
            set { SetAndNotifyIfChanged(ref mIOffset, value, mIOffset != value); }
        }
        
        public double QOffset
        {
            get { return mQOffset;  }   
            set { SetAndNotifyIfChanged(ref mQOffset, value, mQOffset != value); }
        }
        
        public double GainRatio
        {
            get { return mGainRatio; }  
            set { SetAndNotifyIfChanged(ref mGainRatio, value, mGainRatio != value); }
        }
        
        public double Quadrature
        {
            get { return mQuadrature;  }
            set { SetAndNotifyIfChanged(ref mQuadrature, value, mQuadrature != value); }
        }

        /// <summary>
        /// The caller computes changed before the store, so the comparison uses the old value; the
        /// store itself happens unconditionally. A NaN value always compares unequal, so setting
        /// NaN always notifies.
        /// </summary>
        private void SetAndNotifyIfChanged<T>(ref T var, T val, bool changed)
        {
            var = val;
            // No event is raised when nothing has subscribed.
            if (changed && ChangedEvent != null)
                ChangedEvent();
        }
    }
}
