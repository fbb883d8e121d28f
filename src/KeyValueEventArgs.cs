/*
 * Carries one key/value pair, with a message and an event type, as hardware event arguments. Key
 * and Value read from the stored pair, and Arguments returns that same pair boxed as an object.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Keysight.ModularInstruments.M9xxxSupport
{
	[Obfuscation(Exclude = true)]
	public class KeyValueEventArgs : IHardwareEventArgs
	{
		readonly private KeyValuePair<object, object> mKeyValue;
		public object Key { get { return mKeyValue.Key; } }
		public object Value { get { return mKeyValue.Value; } }

		public KeyValueEventArgs(object eventType, string message, KeyValuePair<object, object> inArgs)
		{
			this.Message = message;
			this.Type = eventType;
			mKeyValue = inArgs;
		}

		#region IHardwareEventArgs Members
		public string Message
		{
			get;
			// Message and Type are set only by the constructor.
			private set;
		}
		public object Type
		{
			get;
			private set;
		}
		public object Arguments
		{
			get { return mKeyValue; }
		}

		#endregion
	}
}
