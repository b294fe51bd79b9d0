/*
 * Refreshes sensor readings: VisitComputer traverses each hardware item, and each item is updated,
 * then its sub-hardware is visited recursively. Sensors and parameters need no action.
 */
using LibreHardwareMonitor.Hardware;

// 硬件刷新访问器：遍历并更新所有硬件及子硬件
public class UpdateVisitor : IVisitor
{
    public void VisitComputer(IComputer computer)
    {
        computer.Traverse(this);
    }

    public void VisitHardware(IHardware hardware)
    {
        hardware.Update();
        foreach (IHardware subHardware in hardware.SubHardware)
        {
            subHardware.Accept(this);
        }
    }

    public void VisitSensor(ISensor sensor)
    {
    }

    public void VisitParameter(IParameter parameter)
    {
    }
}
