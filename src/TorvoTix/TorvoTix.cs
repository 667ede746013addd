/*
 * Declares an empty internal class and a static class of public string fields, each holding text
 * identical to its own field name. Nothing here reads or writes these values, so they only hold
 * the strings themselves.
 */
namespace TorvoTix
{
    /// <summary>
    /// With no access modifier, this class is internal and visible only inside its own assembly; it
    /// has no fields or methods.
    /// </summary>
    class TorvoTix
    {
        public TorvoTix() { }
    }
    /// <summary>
    /// Being static, the class cannot be instantiated, and its fields are reached as
    /// TurboGearItems.FieldName.
    /// </summary>
    public static class TurboGearItems
    {
        /// <summary>
        /// The value equals the field name, so renaming either one alone makes them differ. These
        /// are static fields rather than const, so they cannot serve as switch case labels or
        /// attribute arguments.
        /// </summary>
        public static string GPUProcessorClockOffset = "GPUProcessorClockOffset";
        public static string GPUMemoryClockOffset = "GPUMemoryClockOffset";
        public static string GPUVoltageOffset = "GPUVoltageOffset";
        public static string GraphicsOffsetLimit = "GraphicsOffsetLimit";
        public static string MemoryOffsetLimit = "MemoryOffsetLimit";
        public static string GraphicsOffsetLowerLimit = "GraphicsOffsetLowerLimit";
        public static string MemoryOffsetLowerLimit = "MemoryOffsetLowerLimit";
        public static string VoltageOffsetLimit = "VoltageOffsetLimit";
        public static string CoreVoltageMode = "CoreVoltageMode";
        public static string ReferenceClock = "ReferenceClock";
        public static string XMPProfileStatus = "XMPProfileStatus";
        public static string ProcessorCacheRatio = "ProcessorCacheRatio";
        public static string CoreVoltage = "CoreVoltage";
        public static string MemoryMultipliers = "MemoryMultipliers";
        public static string MemoryClockMultipliers = "MemoryClockMultipliers";
        /// <summary>
        /// The spelling ActivitCore is part of the stored text, so any match against these values
        /// needs this exact spelling.
        /// </summary>
        public static string ActivitCore1 = "ActivitCore1";
        public static string ActivitCore2 = "ActivitCore2";
        public static string ActivitCore3 = "ActivitCore3";
        public static string ActivitCore4 = "ActivitCore4";
        public static string TurboBoostShortPowerMax = "TurboBoostShortPowerMax";
        public static string TurboBoostPowerMax = "TurboBoostPowerMax";
        public static string MemoryVoltageByATK = "MemoryVoltageByATK";
        public static string MemoryVoltageByATKOnXMP = "MemoryVoltageByATKOnXMP";
        public static string ProcessorCoreIccMax = "ProcessorCoreIccMax";
        public static string CoreIccMax = "CoreIccMax";
        public static string CacheVoltage = "CacheVoltage";
        public static string CacheIccMax = "CacheIccMax";
        public static string CacheVoltageMode = "CacheVoltageMode";
        public static string CPUFanIsFullSpeed = "CPUFanIsFullSpeed";
        public static string GPUFanIsFullSpeed = "GPUFanIsFullSpeed";
        public static string SystemFanOffsetLimit = "SystemFanOffsetLimit";
        public static string DockingFanOffsetLimit = "DockingFanOffsetLimit";
        public static string SystemFanOffset = "SystemFanOffset";
        public static string DockingFanOffset = "DockingFanOffset";

    }
}
