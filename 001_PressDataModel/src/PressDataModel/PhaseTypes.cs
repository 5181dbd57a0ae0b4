/*
 * Phase kind codes stored in one byte, numbered 0 to 7.
 */
namespace PressDataModel
{
    public enum PhaseTypes : byte
    {
        Pressing = 0,
        Movement = 1,
        Touch = 2,
        Pulling = 3,
        HoldForce = 4,
        Tension = 5,
        Reference = 6,
        Straighten = 7
    }
}
