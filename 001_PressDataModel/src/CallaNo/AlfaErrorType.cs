/*
 * File error kinds, with None first so it is the default.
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
        InvalidData,
    }
}
