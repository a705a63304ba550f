/*
 * Maps exceptions and HRESULTs to a small set of Win32 error codes, and codes back to HRESULTs.
 * GetErrorCode tries three sources in order: a Win32Exception's native code, the low word of a
 * 0x8007xxxx HRESULT, and, for an IOException in the runtime facility, the thread's last Win32
 * error. ThrowIOError and GetMessage turn a last error into an IOException that carries the system
 * message text.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Solveto.Win32 {
    public class Win32Error {
        public enum Code {
            ERROR_SUCCESS			= 0,
            NO_ERROR				= 0,
            ERROR_FILE_EXISTS		=  80,
            ERROR_INSUFFICIENT_BUFFER = 122,
            ERROR_ALREADY_EXISTS 	= 183,
            ERROR_NO_MORE_ITEMS		= 259,
        }
		
        public enum Facility {
            WIN32 = 7,
            URT = 19,
        }
		
        public static Code GetErrorCode(Exception e) {
            Win32Exception ex = e as Win32Exception;
            if (ex != null) { return (Code)ex.NativeErrorCode; }
			
            int hr = Marshal.GetHRForException(e);
            Code ret = GetWin32Error(hr);
            if (ret != Code.ERROR_SUCCESS) { return ret; }

            if (e is System.IO.IOException && GetFacility(hr) == Facility.URT) {
                return (Code)Marshal.GetLastWin32Error();
            }
            // Reaching this point means no Win32 code could be extracted, and ERROR_SUCCESS stands
            // for that.
            return Code.ERROR_SUCCESS;
        }
		
        public static int MakeHR(int win32err) {
            return MakeHR((Code)win32err);
        }

        public static int MakeHR(Code code) {
            // For example, ERROR_ALREADY_EXISTS (183, or 0xB7) becomes 0x800700B7, and
            // GetWin32Error maps it back.
            return ((int)code) | unchecked((int)0x80070000L);
        }

        public static Win32Error.Facility GetFacility(int hr) {
            return (Facility)((hr & 0x0FFF0000) >> 16);
        }

        public static Win32Error.Code GetWin32Error(int hr) {
            // Only HRESULTs whose top 16 bits are 0x8007 carry a Win32 code; for any other value
            // this returns ERROR_SUCCESS.
            if ((hr & 0xFFFF0000L) != 0x80070000L) return Code.ERROR_SUCCESS;
            return (Win32Error.Code)(hr & 0x0000FFFFL);
        }		
		
        public static void ThrowIOError() {
            Code code = (Code)Marshal.GetLastWin32Error();
            // This reads the error left by the last P/Invoke that set it, so call it straight
            // after the failing native call.
            throw new IOException(GetMessage(code), MakeHR(code));
        }
		
        public static string GetMessage(Code code) {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(512);
            if (0 != WinKernel.FormatMessage(0x3200, null, (int)code, 0, sb, sb.Capacity, null)) {
                return sb.ToString();
            }
            return null;
        }
		
        public static bool Is(Exception e, params Code[] codes) {
            Code code = GetErrorCode(e);
            foreach (Code c in codes) {
                if (code == c) { return true; }
            }
            return false;
        }
    }
}
