/*
 * Reject reason codes. The named values form the unbroken range 4 to 23, with Unknown set apart at
 * 255, so casting any other number yields an unnamed value.
 */
namespace PressDataModel
{
    public enum RejectedType
    {
        fcsFMAX        = 4,
        fcsNOFMIN      = 5,
        fcsBORDOINF    = 6,
        fcsBORDOSUP    = 7,
        fcsOPERATORE   = 8,
        fcsESTERNO     = 9,
        fcsMEMORIA     = 10,
        fcsSUPPHIGH    = 11,
        fcsSUPPLOW     = 12,
        fcsCONTROLLO1  = 13,
        fcsSPEEDHIGH   = 14,
        fcsSPEEDLOW    = 15,
        fcsQMAX        = 16,
        fcsNOQMIN      = 17,
        fcsQZMAX       = 18,
        fcsNOQZMIN     = 19,
        fcsCHKPNTHIGH  = 20,
        fcsCHKPNTLOW   = 21,
        fcsCONTROLLO2  = 22,
        fcsCONTROLLO3  = 23,
        Unknown        = 255
    }
}
