// Stand-in for Vanara.PInvoke's AdvApi32, User32, WTSApi32 (not served here) and Kernel32 (served,
// but it needs kernel32.dll). Processes started "as the user" run here as child processes; the
// rundll32 command line that locks the workstation locks the session of the session file a moment
// later, as a process of its own would; an exit request is recorded in that file and printed, and
// does not stop this machine. Token and privilege calls succeed.
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using Microsoft.Win32;
using Velnotec.Stubs.Windows;

namespace Vanara.PInvoke;

/// <summary>
/// Stands for Vanara's HTOKEN and SafeHTOKEN alike; no system handle lies behind it here.
/// </summary>
public class HTOKEN(IntPtr handle) : IDisposable
{
    public IntPtr Handle { get; } = handle;

    public void Dispose() { }
}

public enum ShowWindowCommand
{
    SW_FORCEMINIMIZE = 11
}

[Flags]
public enum SystemShutDownReason : uint
{
    SHTDN_REASON_FLAG_PLANNED = 0x80000000
}

public static class WTSApi32
{
    public static bool WTSQueryUserToken(uint SessionId, out HTOKEN phToken)
    {
        phToken = new HTOKEN((IntPtr)SessionId);
        return true;
    }
}

public static class Kernel32
{
    [Flags]
    public enum CREATE_PROCESS : uint
    {
        NORMAL_PRIORITY_CLASS = 0x00000020,
        CREATE_NO_WINDOW = 0x08000000
    }

    public struct STARTUPINFO
    {
        public ShowWindowCommand ShowWindowCommand { get; set; }
    }

    public struct STARTUPINFOEX
    {
    }

    public class SafePROCESS_INFORMATION : IDisposable
    {
        public Process? hProcess { get; init; }

        public void Dispose() => hProcess?.Dispose();
    }

    public static uint WTSGetActiveConsoleSessionId() => 1;

    public static Process GetCurrentProcess() => Process.GetCurrentProcess();

    public static uint WaitForSingleObject(Process? hHandle, uint dwMilliseconds)
    {
        hHandle?.WaitForExit();
        return 0;
    }

    public static bool GetExitCodeProcess(Process? hProcess, out uint lpExitCode)
    {
        lpExitCode = (uint)(hProcess?.ExitCode ?? 0);
        return hProcess != null;
    }
}

public static class AdvApi32
{
    [Flags]
    public enum TokenAccess : uint
    {
        TOKEN_QUERY = 0x0008,
        TOKEN_ADJUST_PRIVILEGES = 0x0020,
        TOKEN_ALL_ACCESS = 0x000F01FF
    }

    public enum SECURITY_IMPERSONATION_LEVEL
    {
        SecurityImpersonation = 2
    }

    public enum TOKEN_TYPE
    {
        TokenPrimary = 1
    }

    public enum PrivilegeAttributes : uint
    {
        SE_PRIVILEGE_ENABLED = 0x00000002
    }

    public record struct LUID(string Name);

    public record TOKEN_PRIVILEGES(LUID Luid, PrivilegeAttributes Attributes);

    public static bool DuplicateTokenEx(HTOKEN hExistingToken, TokenAccess dwDesiredAccess, object? lpTokenAttributes, SECURITY_IMPERSONATION_LEVEL ImpersonationLevel, TOKEN_TYPE TokenType, out HTOKEN phNewToken)
    {
        phNewToken = new HTOKEN(hExistingToken.Handle);
        return true;
    }

    public static bool OpenProcessToken(Process ProcessHandle, TokenAccess DesiredAccess, out HTOKEN TokenHandle)
    {
        TokenHandle = new HTOKEN(ProcessHandle.Handle);
        return true;
    }

    public static bool LookupPrivilegeValue(string? lpSystemName, string lpName, out LUID lpLuid)
    {
        lpLuid = new LUID(lpName);
        return true;
    }

    public static bool AdjustTokenPrivileges(HTOKEN objectHandle, bool DisableAllPrivileges, TOKEN_PRIVILEGES NewState, out TOKEN_PRIVILEGES PreviousState)
    {
        PreviousState = NewState;
        return true;
    }

    public static bool CreateProcessAsUser(HTOKEN hToken, string? lpApplicationName, StringBuilder lpCommandLine, object? lpProcessAttributes, object? lpThreadAttributes, bool bInheritHandles, Kernel32.CREATE_PROCESS dwCreationFlags, string[]? lpEnvironment, string? lpCurrentDirectory, ref Kernel32.STARTUPINFOEX lpStartupInfo, out Kernel32.SafePROCESS_INFORMATION lpProcessInformation)
        => Start(lpCommandLine.ToString(), out lpProcessInformation);

    public static bool CreateProcessAsUser(HTOKEN hToken, string? lpApplicationName, StringBuilder lpCommandLine, object? lpProcessAttributes, object? lpThreadAttributes, bool bInheritHandles, Kernel32.CREATE_PROCESS dwCreationFlags, string[]? lpEnvironment, string? lpCurrentDirectory, ref Kernel32.STARTUPINFO lpStartupInfo, out Kernel32.SafePROCESS_INFORMATION lpProcessInformation)
        => Start(lpCommandLine.ToString(), out lpProcessInformation);

    /// <summary>
    /// The first word is the program and the rest its arguments; a Windows "X.exe" that is not
    /// there runs the program "X" built here.
    /// </summary>
    static bool Start(string commandLine, out Kernel32.SafePROCESS_INFORMATION processInformation)
    {
        processInformation = new Kernel32.SafePROCESS_INFORMATION();
        if (commandLine == "rundll32.exe user32.dll,LockWorkStation")
        {
            // As with rundll32, the session is locked by a process of its own, a moment later.
            Task.Delay(300).ContinueWith(_ =>
            {
                SessionFile.Update(s => s.Locked = true);
                SystemEvents.OnSessionSwitch(SessionSwitchReason.SessionLock);
            });
            return true;
        }

        var words = commandLine.Split(' ', 2, StringSplitOptions.TrimEntries);
        var program = words[0];
        if (!File.Exists(program) && program.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            program = program[..^4];
        try
        {
            processInformation = new Kernel32.SafePROCESS_INFORMATION { hProcess = Process.Start(program, words.Length > 1 ? words[1] : "") };
            return true;
        }
        catch (Win32Exception)
        {
            return false;
        }
    }
}

public static class User32
{
    [Flags]
    public enum ExitWindowsFlags : uint
    {
        EWX_SHUTDOWN = 0x00000001,
        EWX_REBOOT = 0x00000002,
        EWX_FORCE = 0x00000004
    }

    public struct LASTINPUTINFO
    {
        public uint cbSize;
        public uint dwTime;

        public static LASTINPUTINFO Default => new LASTINPUTINFO { cbSize = 8 };
    }

    public static bool ExitWindowsEx(ExitWindowsFlags uFlags, SystemShutDownReason dwReason)
    {
        Console.WriteLine($"ExitWindowsEx: {uFlags} ({dwReason})");
        SessionFile.Update(s => s.ExitRequest = uFlags.ToString());
        return true;
    }

    /// <summary>
    /// dwTime is the tick count at the session file's last input time.
    /// </summary>
    public static bool GetLastInputInfo(ref LASTINPUTINFO plii)
    {
        var idle = DateTimeOffset.Now - (SessionFile.Read().LastInputTime ?? DateTimeOffset.Now);
        plii.dwTime = unchecked((uint)(Environment.TickCount - (long)idle.TotalMilliseconds));
        return true;
    }
}
