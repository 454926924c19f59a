namespace PwbArasClientsCommon
{
    /// <summary>
    /// Base of the call states that PwbClient hands to the method it runs: MethodName is
    /// "Namespace.Class.Method", an empty LogDirectory means no PwbClient.log, Result 0 is success.
    /// </summary>
    public class MethodCallState
    {
        public string MethodName { get; set; }
        public string LogDirectory { get; set; }
        public int Result { get; set; }
    }
}
