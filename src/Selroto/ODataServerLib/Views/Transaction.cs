namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// A transaction of the service: rows written with its transaction_id are committed or rolled
    /// back together.
    /// </summary>
    [EntitySetAttribute("Transaction")]
    [DataServiceKeyAttribute("transaction_id")]
    public class Transaction
    {
        public global::System.Guid transaction_id { get; set; }

        public static Transaction CreateTransaction(global::System.Guid transaction_id)
        {
            return new Transaction
            {
                transaction_id = transaction_id
            };
        }
    }
}
