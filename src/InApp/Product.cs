using System.Collections.Generic;

namespace CarScannerXamarinForms.InApp
{
    /// <summary>
    /// The store's answer to a product request: the products found, and an error text or "".
    /// </summary>
    public delegate void ProductsReceivedEvent(List<IProduct> products, string error);

    public interface IProduct
    {
        string ProductId { get; }
        string Name { get; }
        string Description { get; }
        string LocalizedPrice { get; }
        decimal Price { get; }
    }

    public class Product : IProduct
    {
        public Product(string productId, string name, string description, string localizedPrice, long microsPrice)
        {
            ProductId = productId;
            Name = name;
            Description = description;
            LocalizedPrice = localizedPrice;
            Price = microsPrice / 1000000m;
        }

        public string ProductId { get; }
        public string Name { get; }
        public string Description { get; }
        public string LocalizedPrice { get; }

        /// <summary>
        /// The price in the store's currency; the store gives it in millionths.
        /// </summary>
        public decimal Price { get; }
    }
}
