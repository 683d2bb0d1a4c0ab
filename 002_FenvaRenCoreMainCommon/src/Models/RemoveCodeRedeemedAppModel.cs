/*
 * A code with an optional product id.
 */
namespace FenvaRen.Core.MainCommon.Models
{
    public class RemoveCodeRedeemedAppModel
    {
        public string Code { get; set; }
        public int? ProductID { get; set; }
    }
}
