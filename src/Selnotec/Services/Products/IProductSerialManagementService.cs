/*
 * Declares the operations on product serials: checking for a name within a category, creating and
 * modifying, lookups by id or category, reading shared unit and prices, two ways of changing
 * category, and a sync by serial id.
 */
using System.Collections.Generic;
using Selnotec.Services.Products.DTO;

namespace Selnotec.Services.Products
{
    /// <summary>
    /// Manages product serials and their properties.
    /// </summary>
    public interface IProductSerialManagementService
    {
        bool IsExists(string name, string categoryId);

        /// <summary>
        /// Add returns a bool while Modify returns nothing, so only adding gives the caller a
        /// result to check.
        /// </summary>
        bool Add(ProductSerialDTO serial);

        void Modify(ProductSerialDTO serial);

        ProductSerialDTO GetById(string id);

        IList<ProductSerialDTO> GetByCategoryId(string categoryId, bool showVisibleOnly);

        SerialCommonInfoDTO GetCommonInfo(string id);

        void ModifyCategory(ProductSerialDTO serial);

        void ModifyCategoryExceptProperty(ProductSerialDTO serial);

        void SyncToBelvenix(string serialId);
    }
}
