/*
 * A phase's enabled flag plus indexed access to its checkpoint data.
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
