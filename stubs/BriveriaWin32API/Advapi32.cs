// Replacement for the maker's BriveriaWin32API Advapi32 wrapper (not in the project, served by no registry):
// the service-control calls of advapi32.dll by P/Invoke.
using System;
using System.Runtime.InteropServices;

namespace BriveriaWin32API
{
    public enum ScmAccessRights
    {
        AllAccess = 0xF003F
    }

    public enum ServiceAccessRights
    {
        AllAccess = 0xF01FF
    }

    public enum ServiceBootFlag
    {
        AutoStart = 0x00000002
    }

    public enum ServiceError
    {
        Normal = 0x00000001
    }

    public static class Advapi32
    {
        public const int SERVICE_WIN32_OWN_PROCESS = 0x00000010;

        [DllImport("advapi32.dll", EntryPoint = "OpenSCManagerW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr OpenSCManager(string machineName, string databaseName, ScmAccessRights desiredAccess);

        [DllImport("advapi32.dll", EntryPoint = "OpenServiceW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr OpenService(IntPtr hSCManager, string serviceName, ServiceAccessRights desiredAccess);

        [DllImport("advapi32.dll", EntryPoint = "ChangeServiceConfigW", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ChangeServiceConfig(IntPtr hService, int serviceType, ServiceBootFlag startType, int errorControl, string binaryPathName, string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName, string password, string displayName);

        [DllImport("advapi32.dll", EntryPoint = "CreateServiceW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr CreateService(IntPtr hSCManager, string serviceName, string displayName, ServiceAccessRights desiredAccess, int serviceType, ServiceBootFlag startType, ServiceError errorControl, string binaryPathName, string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName, string password);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseServiceHandle(IntPtr hSCObject);
    }
}
