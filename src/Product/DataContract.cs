namespace SoldeVex.ZentaRa.Product.Core.DataContract
{
    /// <summary> Outcome of a service call: success flag, payload and a message. </summary>
    public class SolreraResult
    {
        public bool success { get; set; }
        public object data { get; set; }
        public MessageResult message { get; set; }

        public SolreraResult()
        {
            message = new MessageResult();
        }
    }

    /// <summary> Message of a result: type "S", "E" or "W", its text and the action for the caller. </summary>
    public class MessageResult
    {
        public string type { get; set; }
        public string text { get; set; }
        public string action { get; set; }
    }
}
