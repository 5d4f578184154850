namespace EvroLin
{
    /// <summary>
    /// Failure codes for Dorlatra device operations.
    /// </summary>
    public enum OBRILOR_MessageCode
    {
        Empty,
        Generic,

        // Dorlatra
        Failed_Dorlatra_ReadingNumberOfMemoryTrials,
        Failed_Dorlatra_CleaningMemoryTrials,
        Failed_Dorlatra_FormattingMemory,
        Failed_Dorlatra_StartingOnlineCapture,
        Failed_Dorlatra_StartingOfflineCapture,
    }
}
