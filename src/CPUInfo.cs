/*
 * Probes the device's CPU core count and maximum clock speed once, on the first read of Info, and
 * caches both in a shared InfoData. For each value, Utils.SequencedTrials is given a Linux sysfs
 * probe before a UnityEngine.SystemInfo probe. The count is gathered before the frequency because
 * the sysfs frequency probe reads one file per counted core.
 */
using System.IO;
using System.Linq;
using System;
using UnityEngine;

public static class CPUInfo
{
    private static InfoData info;
    public static InfoData Info
    {
        get
        {
            if (info == null)
            {
                info = new InfoData();

                // get cpu count
                Utils.SequencedTrials(
                    info,
                    GetCPUCountAndroidSpecific,
                    GetCPUCountUnity
                );

                Utils.SequencedTrials(
                    info,
                    GetCPUFreqAndroidSpecific,
                    GetCPUFreqUnity
                );
            }

            return info;
        }
    }

    /// <summary>
    /// Only reads Info so the probes run; nothing is printed.
    /// </summary>
    public static void PrintCPUInfo()
    {
        var a = Info;
    }

    /// <summary>
    /// Counts subdirectories of /sys/devices/system/cpu whose names are cpu followed by an integer.
    /// For cpu0, cpu1, cpufreq and cpuidle the count is 2, because freq and idle do not parse.
    /// Returns false when none are found.
    /// </summary>
    private static bool GetCPUCountAndroidSpecific(InfoData info)
    {
        var filenames = Directory.GetDirectories("/sys/devices/system/cpu");
        var cpus = filenames.Select(fn => Path.GetFileNameWithoutExtension(fn)).ToArray();
        var cpux = cpus.Where(x => x.ToLower().StartsWith("cpu")).ToArray();
        var count = 0;
        for (int i = 0; i < cpux.Length; i++)
        {
            var cpu = cpux[i];

            if (cpu.Length > "cpu".Length)
            {
                var numStr = cpu.Substring("cpu".Length);
                var cpuIndex = 0;
                if (int.TryParse(numStr, out cpuIndex))
                {
                    count++;
                }
            }
        }
        info.CPUCount = count;

        if (info.CPUCount <= 0)
        {
            return false;
        }

        return true;
    }

    private static bool GetCPUCountUnity(InfoData info)
    {
        info.CPUCount = SystemInfo.processorCount;
        return true;
    }

    /// <summary>
    /// use android file system to find the max cpu clock speed
    /// </summary>
    private static bool GetCPUFreqAndroidSpecific(InfoData info)
    {
        var maxCpuFreq = 0;
        for (int cpu = 0; cpu < info.CPUCount; cpu++)
        {
            var path = string.Format("/sys/devices/system/cpu/cpu{0}/cpufreq/cpuinfo_max_freq", cpu);
            // A missing or unreadable file throws from File.ReadAllText here instead of making the
            // method return false.
            var maxFreqInKHzStr = File.ReadAllText(path).Trim();
            var maxFreqInKHzInt = 0;
            if (int.TryParse(maxFreqInKHzStr, out maxFreqInKHzInt))
            {
                maxCpuFreq = Mathf.Max(maxCpuFreq, maxFreqInKHzInt);
            }
        }

        // cpuinfo_max_freq holds kHz and the highest value across cores is kept. Multiplying by
        // 1000L happens in long and avoids int overflow, so 2400000 becomes 2400000000 Hz.
        info.CPUFreqHz = maxCpuFreq * 1000L;
        return true;
    }

    private static bool GetCPUFreqUnity(InfoData info)
    {
        // SystemInfo.processorFrequency is in MHz, so 1800 becomes 1800000000 Hz.
        info.CPUFreqHz = SystemInfo.processorFrequency * 1000L * 1000L;
        return true;
    }

    public class InfoData
    {
        public int CPUCount;
        public long CPUFreqHz;
    }
}
