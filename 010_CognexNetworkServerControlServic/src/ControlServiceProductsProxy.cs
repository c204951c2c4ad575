/*
 * Wraps an IProducts implementer in the same way as the other control-service proxies. Each
 * forwarded call takes the shared static read lock, delegates, and on an exception calls
 * HandleException and returns a fallback (0, null or an empty list) instead of throwing. All calls
 * except GetLastChange and the audit callbacks demand the NETWORKSERVER.MANAGE role. The On*
 * callbacks build AuditMsgMethodCall messages named AddProduct, UpdateProduct and DeleteProduct
 * and hand them to SendAuditMsg.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using Cognex.NetworkServer.ControlService.Application.Audit;
using Cognex.NetworkServer.ControlService.Application.Security;
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Cognex.NetworkServer.ControlService.Application
{
    internal class ControlServiceProductsProxy : ControlServiceProxyBase, IProducts
    {
        public ControlServiceProductsProxy(IProducts implementer)
        {
            // No null check is made; a null implementer makes each wrapped call fail inside its
            // try and return its fallback.
            _productsImplementer = implementer;
        }

        public long GetLastChange()
        {
            // The read lock is static in ControlServiceProxyBase, so it is shared with the
            // privileges, security and user-level proxies.
            _rwLock.EnterReadLock();
            try
            {
                return _productsImplementer.GetLastChange();
            }
            catch (Exception ex)
            {
                HandleException(ex);
                // Failure yields 0 here, unlike the -1 returned by the privileges and user-level
                // proxies.
                return 0;
            }
            finally
            {
                _rwLock.ExitReadLock();
            }
        }

        /// <summary>
        /// The role demand is enforced on entry, outside the try, so a caller without the role is
        /// refused before the implementer is reached.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public void AddUpdateProducts(List<CognexProduct> products)
        {
            _rwLock.EnterReadLock();
            try
            {
                // Exceptions are logged and swallowed, so a partly applied list is not rolled back
                // here.
                _productsImplementer.AddUpdateProducts(products);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public void DeleteProduct(string id)
        {
            _rwLock.EnterReadLock();
            try
            {
                _productsImplementer.DeleteProduct(id);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public CognexProduct GetProductByID(string id)
        {
            _rwLock.EnterReadLock();
            try
            {
                return _productsImplementer.GetProductByID(id);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            // Reached only when the implementer threw, because a successful lookup returns from
            // inside the try.
            return null;
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public CognexProduct GetProductByName(string name)
        {
            _rwLock.EnterReadLock();
            try
            {
                return _productsImplementer.GetProductByName(name);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            return null;
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public List<CognexProduct> GetProducts()
        {
            _rwLock.EnterReadLock();
            try
            {
                return _productsImplementer.GetProducts();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            // Failure returns a fresh empty list, never null.
            return new List<CognexProduct>();
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public void DeleteProductSL(string id)
        {
            // Delegates to DeleteProduct, which takes the lock and handles errors; the role is
            // demanded on both methods.
            DeleteProduct(id);
        }

        /// <summary>
        /// Callbacks send an audit message without taking the lock; status is passed through
        /// unchanged.
        /// </summary>
        public void OnProductCreate(CognexProduct product, string status)
        {
            var productParam = new AuditMsgMethodParam("product", product);
            var methodCall = new AuditMsgMethodCall("AddProduct", new List<AuditMsgMethodParam> { productParam }, status);

            SendAuditMsg(methodCall);
        }

        public void OnProductChange(CognexProduct oldProduct, CognexProduct newProduct, string status)
        {
            var oldProductParam = new AuditMsgMethodParam("oldProduct", oldProduct);
            var newProductParam = new AuditMsgMethodParam("newProduct", newProduct);
            // Old value first, then new, as two parameters of a single "UpdateProduct" entry.
            var methodCall = new AuditMsgMethodCall("UpdateProduct", new List<AuditMsgMethodParam> { oldProductParam, newProductParam }, status);

            SendAuditMsg(methodCall);
        }

        public void OnProductRemove(CognexProduct product, string status)
        {
            var productParam = new AuditMsgMethodParam("product", product);
            var methodCall = new AuditMsgMethodCall("DeleteProduct", new List<AuditMsgMethodParam> { productParam }, status);

            SendAuditMsg(methodCall);
        }

        /// <summary>
        /// The product implementer behind every forwarded call, fixed at construction.
        /// </summary>
        private readonly IProducts _productsImplementer;
    }
}
