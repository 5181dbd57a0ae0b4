/*
 * File-reading outcomes, with None at zero as the default value.
 */
namespace CallaNo
{
    public enum AlfaErrorType
    {
        None,
        WrongFileName,
        FileNotFound,
        ReadingError,
        WrongFileStructure,
        FileNotCompatible,
        InvalidData
    }
}
