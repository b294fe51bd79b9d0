/*
 * Holds one snapshot of CPU, GPU and memory readings plus a connection flag. The sampling loop in
 * Program fills it on each tick and hands the same instance to the floating window. ToString
 * formats the snapshot as three lines, and Reset zeroes the readings by copying them from a fresh
 * instance.
 */
using System;
using System.Collections.Generic;

public class HardwareStatus
{
    // HardwareStatus和_floatingForm是共享对象
    public int bConnect { get; set; }
    public int CpuTemperature { get; set; }       // CPU温度（℃）
    public float CpuUsage { get; set; }           // CPU使用率（%）
    public float CpuPower { get; set; }           // CPU功率（W）
    public float CpuFrequency { get; set; }       // CPU频率（MHz）
    public float CpuVoltage { get; set; }         // CPU电压（V）
    public int CpuFanSpeed { get; set; }        // CPU风扇转速（RPM）

    /// <summary>
    /// During a scan the worker writes -1 here as a marker and replaces it before the tick ends.
    /// </summary>
    public int GpuTemperature { get; set; }       // GPU温度（℃）
    public float GpuUsage { get; set; }           // GPU使用率（%）
    public float GpuPower { get; set; }           // GPU功耗（W）
    public float GpuFrequency { get; set; }       // GPU频率（MHz）
    public int GpuFanSpeed { get; set; }        // GPU风扇转速（RPM）

    public float DdrUsage { get; set; }           // 内存（DDR）使用率（%）

    public HardwareStatus()
    {
        CpuTemperature  = 0;
        CpuUsage        = 0f;
        CpuPower        = 0f;
        CpuFrequency    = 0f;
        CpuVoltage      = 0f;
        CpuFanSpeed     = 0;

        GpuTemperature  = 0;
        GpuUsage        = 0f;
        GpuPower        = 0f;
        GpuFrequency    = 0f;
        GpuFanSpeed     = 0;

        DdrUsage        = 0f;
        bConnect        = 0;
    }

    public override string ToString()
    {
        // F1 keeps one decimal, F0 rounds to a whole number and F2 keeps two, so CpuVoltage 1.2345
        // prints as 1.23V and CpuFrequency 4200.6 prints as 4201MHz.
        return "【硬件状态】\n" +
                $"CPU：温度 {CpuTemperature}℃ | 使用率 {CpuUsage:F1}% | 功率 {CpuPower:F1}W | 频率 {CpuFrequency:F0}MHz | 电压 {CpuVoltage:F2}V | 风扇 {CpuFanSpeed}RPM\n" +
                $"GPU：温度 {GpuTemperature}℃ | 使用率 {GpuUsage:F1}% | 功耗 {GpuPower:F1}W | 频率 {GpuFrequency:F0}MHz | 风扇 {GpuFanSpeed}RPM\n" +
                $"DDR：使用率 {DdrUsage:F1}%";
    }

    /// <summary>
    /// 重置测量属性为初始值（数值属性=0，浮点型=0f，便于复用）
    /// </summary>
    public void Reset()
    {
        // 用默认实例的值重置当前对象（复用构造逻辑）
        var defaultStatus = new HardwareStatus();
        // CopyTo skips bConnect, so Reset leaves the connection flag as it was.
        defaultStatus.CopyTo(this);
    }

    /// <summary>
    /// 复制属性到目标对象（内部辅助方法）
    /// </summary>
    private void CopyTo(HardwareStatus target)
    {
        // Field-by-field copy of the twelve readings; a new reading property must be added here,
        // or Reset will not clear it.
        target.CpuTemperature = this.CpuTemperature;
        target.CpuUsage = this.CpuUsage;
        target.CpuPower = this.CpuPower;
        target.CpuFrequency = this.CpuFrequency;
        target.CpuVoltage = this.CpuVoltage;
        target.CpuFanSpeed = this.CpuFanSpeed;
        target.GpuTemperature = this.GpuTemperature;
        target.GpuUsage = this.GpuUsage;
        target.GpuPower = this.GpuPower;
        target.GpuFrequency = this.GpuFrequency;
        target.GpuFanSpeed = this.GpuFanSpeed;
        target.DdrUsage = this.DdrUsage;
    }
}
