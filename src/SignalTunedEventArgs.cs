/*
 * Reports a finished tune as hardware event arguments with a fixed message and the SignalTuned
 * type. The hardware-wait and settling times live in a private Parameters object stored in
 * Arguments, and both time properties read and write through it.
 */
using System;
using System.Reflection;

namespace Keysight.ModularInstruments.M9xxxSupport
{
	[Obfuscation(Exclude = true)]	
	public class SignalTunedEventArgs : IHardwareEventArgs
	{
		#region IHardwareEventArgs Members
		public SignalTunedEventArgs()
		{
			Arguments = new Parameters();
		}

		public double HardwareWaits
		{
			get {
				// If Arguments has been replaced with anything other than Parameters, reads return
				// 0.0 and writes are dropped without error.
				var parms = Arguments as Parameters;				
				return (parms != null) ? parms.HardwareWaits : 0.0;
			}
			set 
			{
				var parms = Arguments as Parameters;
				if (parms != null)
					parms.HardwareWaits = value;
			}
		}

		public double SettlingTime
		{
			get
			{
				var parms = Arguments as Parameters;
				return (parms != null) ? parms.SettlingTime : 0.0;
			}
			set
			{
				var parms = Arguments as Parameters;
				if (parms != null)
					parms.SettlingTime = value;
			}
		}

		public string Message
		{
			get { return "Hardware Tuned"; }
		}

		public object Type
		{
			get { return Core.Events.CoreHardwareEventTypes.SignalTuned; }
		}

		/// <summary>
		/// Publicly settable, so callers can replace the Parameters object that HardwareWaits and
		/// SettlingTime depend on.
		/// </summary>
		public object Arguments { get; set; }
		#endregion

		class Parameters
		{
			internal Parameters()
			{
				HardwareWaits = 0.0;
				SettlingTime = 0.0;
			}

			internal double HardwareWaits { get; set; }
			internal double SettlingTime { get; set; }
		}
	}
}
