// Stand-in for the softphone (its local add-in API): one call the softphone has.
namespace SoftphoneStandIn
{
    /// <summary>
    /// A call in the softphone: its contact id, "incoming" or "outgoing", the far end's address,
    /// and its state: "ringing", "open" or "onhold".
    /// </summary>
    public class SoftphoneCall
    {
        public uint ContactId { get; set; }
        public string Direction { get; set; }
        public string Address { get; set; }
        public string State { get; set; }

        public override string ToString()
        {
            return $"call {ContactId} {Direction} {Address} {State}";
        }
    }
}
