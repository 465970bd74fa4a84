// Stand-in for Xam.Plugin.DeviceInfo (not served here): this machine's model and an id.
using System;
using System.IO;

namespace Plugin.DeviceInfo
{
    /// <summary>
    /// Unlike the plugin, Model and Id come from this host, not a device.
    /// </summary>
    public class DeviceInfoImplementation
    {
        public string Model { get; } = Read("/sys/class/dmi/id/product_name") ?? Environment.OSVersion.Platform.ToString();
        public string Id { get; } = Read("/etc/machine-id") ?? Environment.MachineName;

        static string Read(string path)
        {
            try { string text = File.ReadAllText(path).Trim(); return text.Length > 0 ? text : null; }
            catch (Exception) { return null; }
        }
    }

    public static class CrossDeviceInfo
    {
        public static DeviceInfoImplementation Current { get; } = new DeviceInfoImplementation();
    }
}
