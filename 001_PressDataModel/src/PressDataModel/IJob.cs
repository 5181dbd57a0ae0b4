/*
 * Read-only view of a job: device and job names plus indexed phases.
 */
namespace PressDataModel
{
    public interface IJob
    {
        string DeviceName { get; }
        string JobName { get; }

        IPhase GetPhase(int index);
        int PhaseCount { get; }
    }
}
