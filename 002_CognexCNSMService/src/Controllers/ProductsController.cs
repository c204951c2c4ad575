/*
 * Returns the product list from the product repo to signed-in clients on a single GET route, with
 * no filtering or paging here.
 */
using Cognex.CNSM.Service.Models;
using Cognex.CNSM.Service.Repos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public class ProductsController : ControllerBase
    {
        private readonly IProductRepo mProductRepo;

        public ProductsController(IProductRepo productRepo)
        {
            mProductRepo = productRepo;
        }


        [HttpGet]
        public async Task<IEnumerable<Product>> GetProducts()
        {
            var products = await mProductRepo.GetProducts();

            return products;
        }
    }
}
