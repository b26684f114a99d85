namespace VallaNix
{
    /// <summary>
    /// The point of a traced call a trace line is written at.
    /// </summary>
    public enum CallEventType
    {
        StartingToCall,
        FinishedCall,
        ExceptionInCall
    }
}
