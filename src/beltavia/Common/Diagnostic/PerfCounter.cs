/*
 * Measures elapsed time in seconds with the Windows high-resolution performance counter.
 */
using System;
using System.Runtime.InteropServices;

namespace beltavia.Common.Diagnostic
{
    public struct PerfCounter
    {
        private Int64 _i64Start;

        [DllImport("kernel32.dll")]
        static extern bool QueryPerformanceCounter(ref Int64 performanceCount);

        [DllImport("kernel32.dll")]
        static extern bool QueryPerformanceFrequency(ref Int64 frequency);

        public float Finish()
        {
            Int64 i64PerfCount = 0;
            QueryPerformanceCounter(ref i64PerfCount);

            Int64 i64Frequency = 0;
            QueryPerformanceFrequency(ref i64Frequency);

            // Example: 3,000,000 ticks at a frequency of 10,000,000 per second give 0.3.
            return (i64PerfCount - _i64Start) / (float)i64Frequency;
        }

        /// <summary>
        /// Returns a copy of this value-type struct, so Finish must be called on that copy or on
        /// the same variable.
        /// </summary>
        public PerfCounter Start()
        {
            _i64Start = 0;
            QueryPerformanceCounter(ref _i64Start);
            return this;
        }
    }
}
