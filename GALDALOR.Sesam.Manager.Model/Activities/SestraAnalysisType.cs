/*
 * Sestra analysis kinds numbered from 0, plus SestraFileType with SIN 0, SIF 1 and SIU 2, an order
 * that differs from DefaultFileType.
 */
namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public enum SestraAnalysisType
    {
        Static = 0,
        Eigenvalue,
        UserDefined,
        StaticReduction,
        StaticRetracking,
        TensionCompression
    }

    public enum SestraFileType
    {
        SIN = 0,
        SIF,
        SIU
    }
}
