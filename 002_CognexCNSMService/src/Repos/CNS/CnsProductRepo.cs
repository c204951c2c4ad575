/*
 * Reads the product list, with each product's releases, privileges and features, from the Products
 * route of the CNS HTTP service; it offers no writes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cognex.CNSM.Service.Models;
using Cognex.CNSM.Service.Services.CNS;

namespace Cognex.CNSM.Service.Repos.CNS
{
    public class CnsProductRepo : IProductRepo
    {
        private readonly CnsHttpService mCnsService;
        public CnsProductRepo(CnsHttpService cnsHttpService)
        {
            this.mCnsService = cnsHttpService;
        }

        public async Task<List<Product>> GetProducts()
        {
            var products = await mCnsService.GetAsync<List<Product>>($"ControlService/Products/");
            return products;
        }
    }
}
