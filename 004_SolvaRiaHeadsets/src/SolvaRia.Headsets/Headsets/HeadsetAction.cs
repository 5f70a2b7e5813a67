namespace SolvaRia.Headsets.Headsets
{
    /// <summary>What a headset button asks of the softphone.</summary>
    public enum HeadsetAction
    {
        AnswerCall,
        EndCall,
        RejectCall,
        DialNumber,
        DialDtmf,
        Redial
    }
}
