/*
 * Carries an event's kind, an optional input object and a Responses slot for replies. Through
 * IHardwareEventArgs it exposes the kind as an object and an empty message.
 */
using System;
using System.Reflection;

namespace Keysight.ModularInstruments.M9xxxSupport
{
    [Obfuscation(Exclude = true)]
    public class HardwareDependencyEventArgs : IHardwareEventArgs
    {
        public HardwareDependencyEventArgs(HardwareDependencyEventArgsType eventType) : this(eventType, null) { }

        public HardwareDependencyEventArgs(HardwareDependencyEventArgsType eventType, object inArgs)
        {
            Type = eventType;
            Arguments = inArgs;
        }

        public HardwareDependencyEventArgsType Type { get; private set; }

        public object Arguments { get; set; }
        
        /// <summary>
        /// Neither constructor sets this, so it stays null until something assigns it.
        /// </summary>
        public object Responses { get; set; }

        #region IHardwareEventArgs Members

        object IHardwareEventArgs.Type
        {
            get { return this.Type; }
        }

        string IHardwareEventArgs.Message
        {
            get { return ""; }
        }

        #endregion
    }
}
