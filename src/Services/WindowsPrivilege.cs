/*
 * Tells whether this process's token holds SeShutdownPrivilege, the right Windows asks for before
 * it powers the computer off. The token's privilege list is read through advapi32; holding the
 * privilege is enough, since shutdown.exe enables it itself. Only called from ShutdownView behind
 * its OperatingSystem.IsWindows() check, so nothing here runs off Windows.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SolteBex.Services;

public static class WindowsPrivilege
{
    private const uint TokenQuery = 0x0008;
    private const int TokenPrivilegesClass = 3;
    private const string ShutdownPrivilegeName = "SeShutdownPrivilege";

    [StructLayout(LayoutKind.Sequential)]
    private struct Luid
    {
        public uint LowPart;
        public int HighPart;
    }

    [DllImport("kernel32.dll")]
    private static extern IntPtr GetCurrentProcess();

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool CloseHandle(IntPtr handle);

    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool OpenProcessToken(IntPtr process, uint desiredAccess, out IntPtr token);

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool LookupPrivilegeValue(string? systemName, string name, out Luid luid);

    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool GetTokenInformation(IntPtr token, int infoClass, IntPtr info, int length, out int returnLength);

    /// <summary>
    /// Reads the current token's privileges and reports, in Arabic, whether the shutdown privilege
    /// is among them. A failing Win32 call gives Available false with its error text.
    /// </summary>
    public static (bool Available, string Message) CheckShutdownPrivilege()
    {
        if (!OpenProcessToken(GetCurrentProcess(), TokenQuery, out var token))
        {
            return (false, "تعذّر فحص الصلاحية: " + LastError());
        }

        var buffer = IntPtr.Zero;
        try
        {
            if (!LookupPrivilegeValue(null, ShutdownPrivilegeName, out var wanted))
            {
                return (false, "تعذّر فحص الصلاحية: " + LastError());
            }

            // The first call only reports the size the privilege list needs.
            GetTokenInformation(token, TokenPrivilegesClass, IntPtr.Zero, 0, out var length);
            buffer = Marshal.AllocHGlobal(length);
            if (!GetTokenInformation(token, TokenPrivilegesClass, buffer, length, out _))
            {
                return (false, "تعذّر فحص الصلاحية: " + LastError());
            }

            // TOKEN_PRIVILEGES: a DWORD count, then LUID_AND_ATTRIBUTES entries of 12 bytes each.
            var count = Marshal.ReadInt32(buffer);
            var entrySize = Marshal.SizeOf<Luid>() + sizeof(uint);
            for (var i = 0; i < count; i++)
            {
                var luid = Marshal.PtrToStructure<Luid>(buffer + sizeof(uint) + i * entrySize);
                if (luid.LowPart == wanted.LowPart && luid.HighPart == wanted.HighPart)
                {
                    return (true, "حسابك يملك صلاحية «إيقاف تشغيل النظام»، ويستطيع البرنامج إغلاق الكمبيوتر.");
                }
            }

            return (false, "الحساب الحالي لا يملك صلاحية «إيقاف تشغيل النظام»، فقد يرفض ويندوز أمر الإغلاق. " +
                           "شغّل البرنامج كمسؤول، أو اطلب من مسؤول الجهاز منح حسابك هذه الصلاحية.");
        }
        finally
        {
            if (buffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(buffer);
            }

            CloseHandle(token);
        }
    }

    private static string LastError() => new Win32Exception(Marshal.GetLastWin32Error()).Message;
}
