/*
 * Process-wide cancel flag: CancelCurrentOperation sets it and InterruptionPoint throws while it
 * is set. ResetInterruptionPoint must clear it before the next operation, or every later check
 * throws.
 */
using System;

namespace Box.Client
{
    class InterruptionPointsManager
    {
        internal static bool stopExecutionNow_;

        public static void CancelCurrentOperation()
        {
            stopExecutionNow_ = true;
        }

        public static void ResetInterruptionPoint()
        {
            stopExecutionNow_ = false;
        }

        public static void InterruptionPoint()
        {
            if (stopExecutionNow_)
            {
                throw new Exception("Canceled by user");
            }
        }
    }
}
