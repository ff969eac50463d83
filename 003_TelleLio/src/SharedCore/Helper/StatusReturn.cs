namespace SharedCore.Helper
{
    /// <summary>
    /// Result of a local validation: whether it passed and the message to show when not.
    /// </summary>
    public class StatusReturn
    {
        public bool Success { get; set; }
        public string Message { get; set; }

        public StatusReturn(bool pSuccess, string pMessage = "")
        {
            Success = pSuccess;
            Message = pMessage;
        }
    }
}
