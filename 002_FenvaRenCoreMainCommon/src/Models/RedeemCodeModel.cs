/*
 * A code to redeem for a product, with an optional account code id.
 */
namespace FenvaRen.Core.MainCommon.Models
{
    public class RedeemCodeModel
    {
        public string Code { get; set; }

        public int ProductId { get; set; }

        public int? AccountCodeId { get; set; }
    }
}
