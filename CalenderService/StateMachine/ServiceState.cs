namespace CalenderService.StateMachine
{
    /// <summary>
    /// Explicit values; keep them stable if the numbers are stored or compared.
    /// </summary>
    public enum ServiceState
    {
        Idle = 0,
        Busy = 1,
        InUpdateSession = 2,
        WaitingMaintain = 3,
        Maintaining = 4,
        Stopping = 5,
    }
}
