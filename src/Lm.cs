/*
 * Reads one environment value from a native library and picks the DLL that matches the process
 * bitness at run time. Each import sits in its own nested class, so P/Invoke resolves only the DLL
 * that is actually called.
 */
using System;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace CaoSQLExternalTriggerDispatcher
{
    class Lm
    {
        bool Is64Bit
        {
            get
            {
                // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one.
                return (8 == IntPtr.Size);
            }
        }

        public Int32 LM_GetEnvironmentValue()
        {
            if (Is64Bit)
            {
                return ORiNlm64.LM_GetEnvironmentValue();
            }
            else
            {
                // Used whenever the process is not 64-bit.
                return ORiNlm86.LM_GetEnvironmentValue();
            }
        }

        private class ORiNlm64
        {
            [DllImport("ORiNlm64.dll")]
            public static extern Int32 LM_GetEnvironmentValue();
        }

        private class ORiNlm86
        {
            [DllImport("ORiNlm.dll")]
            public static extern Int32 LM_GetEnvironmentValue();
        }

    }
}
