// Stand-in for the maker's ATKHelper (BriveriaWin32API), which asks the notebook's ACPI control driver.
// That device is not on these machines and is not rebuilt: this answers as a machine without it.
namespace BriveriaWin32API
{
    public enum DOUBLE_POWER_STATUS
    {
        DS_NOTSUPPORT
    }

    public enum DOCKING_STATUS
    {
        DS_NOTSUPPORT
    }

    public static class ATKHelper
    {
        public static bool GetPowerStatus(out DOUBLE_POWER_STATUS PowerStatus)
        {
            PowerStatus = DOUBLE_POWER_STATUS.DS_NOTSUPPORT;
            return false;
        }

        public static bool GetDockingStatus(out DOCKING_STATUS DockingStatus)
        {
            DockingStatus = DOCKING_STATUS.DS_NOTSUPPORT;
            return false;
        }
    }
}
