/*
 * Numbered reject codes that run without gaps from 4 to 23, with no values from 0 to 3 and a
 * separate Unknown code outside the range.
 */
namespace PressDataModel
{
    public enum RejectedType
    {
        fcsFMAX = 4,

        fcsNOFMIN = 5,

        fcsBORDOINF = 6,

        fcsBORDOSUP = 7,

        fcsOPERATORE = 8,

        fcsESTERNO = 9,

        fcsMEMORIA = 10,

        fcsSUPPHIGH = 11,

        fcsSUPPLOW = 12,

        fcsCONTROLLO1 = 13,

        fcsSPEEDHIGH = 14,

        fcsSPEEDLOW = 15,

        fcsQMAX = 16,

        fcsNOQMIN = 17,

        fcsQZMAX = 18,

        fcsNOQZMIN = 19,

        fcsCHKPNTHIGH = 20,

        fcsCHKPNTLOW = 21,

        fcsCONTROLLO2 = 22,

        fcsCONTROLLO3 = 23,

        /// <summary>
        /// Unknown sits at 255, well apart from the 4–23 block.
        /// </summary>
        Unknown = 255,
    }
}
