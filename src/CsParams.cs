using System.Runtime.InteropServices;
using Keysight.ModularInstruments.Core.Register;

namespace Keysight.ModularInstruments.M9xxxSupport
{
    /// <summary>
    /// A structure with Stream Command Step parameters
    /// </summary>
    [ComVisible(true)]
    [System.Reflection.Obfuscation(Exclude = true)]
    public class CsParams
    {	
        /// <summary>
        /// Constructor of CsParams
        /// </summary>
        public CsParams(IRegister csFwrdAddrReg,
                        IRegister csResumeReg,
                        IRegister eventReg,
                        IRegister csStatusReg,
                        IRegister csProgReg,
                        IRegister csFifoStateReg, 
                        IRegister csTimerReg, 
                        IRegister timeoutTimerReg, 
                        IBitField enableStreamBF,
                        IBitField enableForwardBF)
        {
            // References are stored without null checks. All fields stay public and mutable after
            // construction.
            CsFwrdAddrReg = csFwrdAddrReg;
            // The unchecked cast on UserCommandBit is needed because 0x8000_0000 exceeds
            // int.MaxValue, so that mask is stored as a negative int with only the top bit set.
            CsResumeReg = csResumeReg;
            EventReg = eventReg;
            CsStatusReg = csStatusReg;
            // AltUserEventBit stays -1 when unused, so users must test for -1 before treating it
            // as a mask. Each instance gets its own TrigEventBits array, each element holding one
            // distinct bit.
            CsProgressReg = csProgReg;
            CsFifoStateReg = csFifoStateReg;
            CsTimerReg = csTimerReg;
            TimeoutTimerReg = timeoutTimerReg;
            EnableStreamBF = enableStreamBF;
            // FifoSize keeps -1 and the bit masks keep their defaults unless the caller overwrites
            // them after construction.
            EnableForwardBF = enableForwardBF;
        }

        /// <summary>
        /// Size of the FIFO in 32-bit words
        /// </summary>
        public int FifoSize = -1;

        /// <summary>
        /// Whether the padding is required
        /// </summary>
        public bool PaddingNeeded = false;

        /// <summary>
        /// Register to write the address of the next command step
        /// </summary>
        public IRegister CsFwrdAddrReg;

        /// <summary>
        /// Register to resume FIFO 
        /// </summary>
        public IRegister CsResumeReg;

        /// <summary>
        /// Register to control exact-time event
        /// </summary>
        public IRegister EventReg;

        /// <summary>
        /// Register to load Command Step and time counter
        /// </summary>
        public IRegister CsTimerReg;

        /// <summary>
        /// Individual error conditions on how to resume the FIFO.
        /// </summary>
        public IRegister CsStatusReg;

        /// <summary>
        /// The current Command Step
        /// </summary>
        public IRegister CsProgressReg;

        /// <summary>
        /// The state of the Command Step FIFO
        /// </summary>
        public IRegister CsFifoStateReg;

        /// <summary>
        /// The timer prior to timeout to a stop state for the FIFO
        /// </summary>
        public IRegister TimeoutTimerReg;

        /// <summary>
        /// Bit to enable the stream command table
        /// </summary>
        public IBitField EnableStreamBF;

        /// <summary>
        /// Bit to enable the jump forward to the next step
        /// </summary>
        public IBitField EnableForwardBF;

        /// <summary>
        /// The value of User Command Start Event bit in the Event Register
        /// </summary>
        public int UserCommandBit = unchecked((int)0x8000_0000);

        /// <summary>
        /// The value of User Event bit in the Event Register
        /// </summary>
        public int UserEventBit = 0x1000;

        /// <summary>
        /// The alternate position of the value of User Event bit in the Event Register. -1 if not used.
        /// </summary>
        public int AltUserEventBit = -1;

        /// <summary>
        /// The value of enabling the timeout masking
        /// </summary>
        public int TimeoutMaskBit = 0x2000;

        /// <summary>
        /// The value of multiple trigger events.
        /// </summary>
        public int[] TrigEventBits = {0x2000_0000, 0x1000_0000, 0x0800_0000, 0x0400_0000};
    }
}
