/*
 * Phase kinds stored as bytes, numbered implicitly from 0 (Pressing) to 7 (Straighten).
 */
namespace PressDataModel
{
    /// <summary>
    /// Tipo di fase
    /// </summary>
    public enum PhaseTypes : byte
    {
        Pressing,
        Movement,
        Touch,
        Pulling,
        HoldForce,
        Tension,
        Reference,
        Straighten
    };
}
