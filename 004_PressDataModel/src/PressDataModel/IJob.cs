/*
 * Read-only view of a job, exposing its phases by index up to PhaseCount.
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
