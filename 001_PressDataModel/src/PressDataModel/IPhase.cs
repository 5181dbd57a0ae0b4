/*
 * Read-only view of a phase: enabled state and indexed checkpoint data.
 */
namespace PressDataModel
{
    public interface IPhase
    {
        bool Enabled { get; }
        CheckPointData GetCheckPoint(int index);
        int CheckPointCount { get; }
    }

}
