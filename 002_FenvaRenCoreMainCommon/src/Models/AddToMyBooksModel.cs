/*
 * Request body that names a product and an account application.
 */
namespace FenvaRen.Core.MainCommon.Models
{
    public class AddToMyBooksModel
    {
        public int ProductId { get; set; }

        public int AccountApplicationId { get; set; }
    }
}
