/*
 * Declares a single asynchronous call that returns the full product list.
 */
using Cognex.CNSM.Service.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Repos
{
    public interface IProductRepo
    {
        Task<List<Product>> GetProducts();
    }
}
