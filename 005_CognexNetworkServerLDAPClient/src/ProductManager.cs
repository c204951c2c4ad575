/*
 * Stores products and their releases as directory entries under ou=ProductDirectory below the
 * connection's suffix, with each release a child entry of its product. Writes enter through
 * AddUpdateProducts, which chooses add or update for each product on one shared root connection,
 * and through DeleteProduct. Each of these raises a create, change or remove event carrying
 * StatusOK or the exception message, then rethrows any failure. AddProduct, UpdateProduct and
 * DeleteProduct mark the products directory as changed in a finally block, and GetLastChange
 * reports that marker. Reads search one level under the products container and attach each
 * product's releases through a second search beneath its entry.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Text;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.LDAP.Client
{
    public class ProductManager : ManagerBase, Cognex.NetworkServer.ServiceBase.Internal.IProducts
    {
        /// <summary>
        /// Used both as the naming attribute in every DN this class builds and as the stored name
        /// attribute on product and release entries.
        /// </summary>
        private const string Name = "cn";

        /// <summary>
        /// Held as object[] so the classes go straight in as the several values of one
        /// DirectoryAttribute.
        /// </summary>
        private static readonly object[] ProductObjectClasses = { "top", "cognexProduct" };
        private static readonly object[] ProductReleaseObjectClasses = { "top", "cognexProductRelease" };

        public event AddProductDelegate ProductCreate;
        public event UpdateProductDelegate ProductChange;
        public event DeleteProductDelegate ProductRemove;

        internal ProductManager()
        {
        }

        /// <summary>
        /// The marker is set by the add, update and delete paths even when they fail.
        /// </summary>
        public long GetLastChange()
        {
            return GetLastChangeForDirectory(ProductsOU);
        }

        /// <summary>
        /// Processes the list in order. A product with no CognexUID gets a new one and is added; a
        /// product with a UID is updated, or added under that UID if no stored entry has it. The
        /// first failure propagates and stops the loop, leaving earlier products already written,
        /// and a null list throws at the foreach.
        /// </summary>
        public void AddUpdateProducts(List<Cognex.NetworkServer.ServiceBase.Internal.CognexProduct> products)
        {
            using (LDAPConnection conn = Client.LDAPConnectionFactory.GetRootConnection())
            {
                foreach (Cognex.NetworkServer.ServiceBase.Internal.CognexProduct product in products)
                {
                    if (string.IsNullOrEmpty(product.CognexUID))
                    {
                        AddProduct(product, conn);
                    }
                    else
                    {
                        UpdateProduct(product, conn);
                    }
                }

            }
        }

        /// <summary>
        /// The product entry must exist before its release child entries can be added beneath it.
        /// id lets UpdateProduct keep a caller-given UID; otherwise a new GUID is assigned and
        /// written back into product, so the caller sees it.
        /// </summary>
        private void AddProduct(Cognex.NetworkServer.ServiceBase.Internal.CognexProduct product, LDAPConnection conn, string id = null)
        {
            try
            {
                product.CognexUID = string.IsNullOrEmpty(id) ? System.Guid.NewGuid().ToString() : id;

                var addRequest = new AddRequest(GetProductDN(product.Name, conn));
                addRequest.Attributes.Add(new DirectoryAttribute(ObjectClass, ProductObjectClasses));
                addRequest.Attributes.Add(new DirectoryAttribute(Name, product.Name));
                addRequest.Attributes.Add(new DirectoryAttribute(CognexUIDAttribute, product.CognexUID));

                // Optional attributes are left out rather than sent empty: a null image, or a null
                // or empty feature list, adds nothing to the request.
                if (product.ProductImage != null)
                {
                    addRequest.Attributes.Add(new DirectoryAttribute(ProductImageAttribute, product.ProductImage));
                }

                if (product.SupportedFeatures != null && product.SupportedFeatures.Count > 0)
                {
                    addRequest.Attributes.Add(new DirectoryAttribute(SupportedFeatureAttribute, product.SupportedFeatures.ToArray<object>()));
                }

                SendAddRequest(addRequest, conn);

                PrivilegeManager mgr = new PrivilegeManager();
                mgr.AddUpdatePrivileges(product.Privileges ?? new List<Cognex.NetworkServer.ServiceBase.Internal.CognexPrivilege>());

                if (product.Releases != null)
                {
                    foreach (Cognex.NetworkServer.ServiceBase.Internal.CognexProductRelease release in product.Releases)
                    {
                        AddProductRelease(product.Name, release, conn);
                    }
                }

                DoProductCreate(product, StatusOK);
            }
            catch (Exception ex)
            {
                // On failure the create event carries the exception message before rethrowing.
                // When UpdateProduct routed the call here, its own catch then also raises a change
                // event with a null old product.
                DoProductCreate(product, ex.Message);
                throw;
            }
            finally
            {
                // Runs whether or not the add succeeded, so GetLastChange moves even after a
                // partial write.
                SetLastChangeForDirectory(ProductsOU);
            }
        }

        /// <summary>
        /// Compares the incoming product with the stored one found by UID and sends only what
        /// differs: an RDN rename, a modify for features and image, and per-release adds or
        /// rewrites. If no stored entry has the UID the call becomes an add under that UID, and
        /// only ProductCreate fires. A missing UID throws before any lookup, and the catch still
        /// raises ProductChange with a null old product.
        /// </summary>
        private void UpdateProduct(Cognex.NetworkServer.ServiceBase.Internal.CognexProduct product, LDAPConnection conn)
        {
            Cognex.NetworkServer.ServiceBase.Internal.CognexProduct oldProduct = null;

            try
            {
                if (string.IsNullOrEmpty(product.CognexUID))
                {
                    throw new CDSException(CDSException.PRODUCT_HAS_NO_VALID_UID);
                }
                // GetProductByID opens its own root connection for this lookup instead of using
                // conn.
                oldProduct = GetProductByID(product.CognexUID);
                if (oldProduct == null)
                {
                    AddProduct(product, conn, product.CognexUID);
                }
                else
                {
                    // The rename runs before the modify because the modify is addressed by the new
                    // name; for example "Widget" to "Gadget" moves cn=Widget,ou=ProductDirectory,S
                    // to cn=Gadget under the same parent, where S is conn.Suffix.
                    if (!Object.Equals(product.Name, oldProduct.Name))
                    {
                        string oldDn = GetProductDN(oldProduct.Name, conn);
                        string newParentDN = GetParentDN(oldDn);
                        string newName = Name + "=" + product.Name;
                        ModifyDNRequest renameRequest = new ModifyDNRequest(oldDn, newParentDN, newName);
                        SendModifyDNRequest(renameRequest, conn);
                    }

                    List<DirectoryAttributeModification> modifications = new List<DirectoryAttributeModification>();

                    // SequenceEqual is order-sensitive: the same features in another order still
                    // cause a Replace. A missing stored attribute reads back as an empty list, not
                    // null, and a null given list counts as empty.
                    if (!(product.SupportedFeatures ?? new List<string>()).SequenceEqual(oldProduct.SupportedFeatures))
                    {
                        if (product.SupportedFeatures != null && product.SupportedFeatures.Count > 0)
                        {
                            modifications.Add(GetDirectoryAttributeModification(SupportedFeatureAttribute, product.SupportedFeatures.ToArray(), DirectoryAttributeOperation.Replace));
                        }
                        else
                        {
                            // A null or empty new list removes the stored feature attribute
                            // instead of replacing it with nothing.
                            modifications.Add(GetDirectoryAttributeModification(SupportedFeatureAttribute, string.Empty, DirectoryAttributeOperation.Delete));
                        }
                    }

                    // A null image leaves the stored image as it is; nothing on this path removes
                    // an image.
                    if (product.ProductImage != null)
                    {
                        modifications.Add(GetDirectoryAttributeModification(ProductImageAttribute, product.ProductImage, DirectoryAttributeOperation.Replace));
                    }
                    // No modify request is sent when neither the features nor the image changed.
                    if (modifications.Count > 0)
                    {
                        var modifyRequest = new ModifyRequest(GetProductDN(product.Name, conn), modifications.ToArray());
                        SendModifyRequest(modifyRequest, conn);
                    }

                    // Releases are matched by CognexUID. Unlike AddProductRelease, an update
                    // rejects a release without a UID. Stored releases missing from
                    // product.Releases (or all of them, when it is null) are left in place.
                    foreach (Cognex.NetworkServer.ServiceBase.Internal.CognexProductRelease release in product.Releases ?? new List<Cognex.NetworkServer.ServiceBase.Internal.CognexProductRelease>())
                    {
                        if (string.IsNullOrEmpty(release.CognexUID))
                        {
                            throw new CDSException(CDSException.ERROR_ADDING);
                        }
                        // oldProduct.Releases was filled by SearchProducts, so it is a list even
                        // when the product has no releases.
                        Cognex.NetworkServer.ServiceBase.Internal.CognexProductRelease oldRelease = oldProduct.Releases.Find(x => release.CognexUID.Equals(x.CognexUID));
                        if (oldRelease == null)
                        {
                            AddProductRelease(product.Name, release, conn);
                        }
                        else
                        {
                            // The release is rewritten only when name, date or version differs
                            // from what is stored. A new name is first given to the entry's RDN,
                            // since the modify below addresses the release by its new name.
                            if (!release.Name.Equals(oldRelease.Name) || !release.ProductDate.Equals(oldRelease.ProductDate) || !release.ProductVersion.Equals(oldRelease.ProductVersion))
                            {
                                if (!release.Name.Equals(oldRelease.Name))
                                {
                                    // The old release DN is built under product.Name, the
                                    // product's new name, relying on the product rename above
                                    // having carried its child entries with it.
                                    string oldReleaseDn = GetProductReleaseDN(product.Name, oldRelease, conn);
                                    SendModifyDNRequest(new ModifyDNRequest(oldReleaseDn, GetParentDN(oldReleaseDn), Name + "=" + release.Name), conn);
                                }
                                // ModifyProductRelease replaces all four attributes, so an
                                // unchanged field is rewritten with its same value.
                                ModifyProductRelease(product.Name, release, conn);
                            }
                        }
                    }

                    PrivilegeManager mgr = new PrivilegeManager();
                    // Privileges are written on every update, whatever else changed.
                    mgr.AddUpdatePrivileges(product.Privileges ?? new List<Cognex.NetworkServer.ServiceBase.Internal.CognexPrivilege>());

                    DoProductChange(oldProduct, product, StatusOK);
                }
            }
            catch (Exception ex)
            {
                DoProductChange(oldProduct, product, ex.Message);
                throw;
            }
            finally
            {
                SetLastChangeForDirectory(ProductsOU);
            }
        }


        /// <summary>
        /// Adds one release as a child of the named product and fills an empty CognexUID with a new
        /// GUID written back into release. The date is stored as text in GeneralizedTimeFormat, the
        /// format LDAPEntryToProductRelease parses back. No event is raised here; failures
        /// propagate to the calling add or update.
        /// </summary>
        private void AddProductRelease(string productName, Cognex.NetworkServer.ServiceBase.Internal.CognexProductRelease release, LDAPConnection conn)
        {
            release.CognexUID = string.IsNullOrEmpty(release.CognexUID) ? System.Guid.NewGuid().ToString() : release.CognexUID;

            var addRequest = new AddRequest(GetProductReleaseDN(productName, release, conn));
            addRequest.Attributes.Add(new DirectoryAttribute(ObjectClass, ProductReleaseObjectClasses));
            addRequest.Attributes.Add(new DirectoryAttribute(Name, release.Name));
            addRequest.Attributes.Add(new DirectoryAttribute(CognexUIDAttribute, release.CognexUID));
            addRequest.Attributes.Add(new DirectoryAttribute(ProductVersionAttribute, release.ProductVersion));
            addRequest.Attributes.Add(new DirectoryAttribute(ProductDateAttribute, release.ProductDate.ToString(GeneralizedTimeFormat)));

            SendAddRequest(addRequest, conn);
        }

        /// <summary>
        /// Addresses the release by its current name, so a renamed release must already have had
        /// its RDN moved.
        /// </summary>
        private void ModifyProductRelease(string productName, Cognex.NetworkServer.ServiceBase.Internal.CognexProductRelease release, LDAPConnection conn)
        {
            var modifyRequest = new ModifyRequest(GetProductReleaseDN(productName, release, conn));
            modifyRequest.Modifications.Add(GetDirectoryAttributeModification(Name, release.Name, DirectoryAttributeOperation.Replace));
            modifyRequest.Modifications.Add(GetDirectoryAttributeModification(CognexUIDAttribute, release.CognexUID, DirectoryAttributeOperation.Replace));
            modifyRequest.Modifications.Add(GetDirectoryAttributeModification(ProductVersionAttribute, release.ProductVersion, DirectoryAttributeOperation.Replace));
            modifyRequest.Modifications.Add(GetDirectoryAttributeModification(ProductDateAttribute, release.ProductDate.ToString(GeneralizedTimeFormat), DirectoryAttributeOperation.Replace));

            SendModifyRequest(modifyRequest, conn);
        }

        /// <summary>
        /// Returns every entry the filter matches one level under the product, which are its
        /// release children.
        /// </summary>
        private List<Cognex.NetworkServer.ServiceBase.Internal.CognexProductRelease> GetProductReleases(Cognex.NetworkServer.ServiceBase.Internal.CognexProduct product, LDAPConnection conn)
        {
            string filter = DefaultFilter; 
            return SearchProductReleases(filter, product.Name, conn);
        }

        /// <summary>
        /// Looks the product up by UID and deletes its entry together with related permissions. An
        /// unknown id throws ENTRY_TO_DELETE_NOT_FOUND, and the remove event then carries a null
        /// product and the message. The inner finally marks the directory changed before the
        /// connection is disposed, even on failure; the success event fires only after disposal.
        /// </summary>
        public void DeleteProduct(string id)
        {
            Cognex.NetworkServer.ServiceBase.Internal.CognexProduct oldProduct = null;

            try
            {
                using (LDAPConnection conn = Client.LDAPConnectionFactory.GetRootConnection())
                {
                    try
                    {
                        oldProduct = SearchSingleProductByID(id, conn);
                        if (oldProduct == null)
                        {
                            throw new CDSException(CDSException.ENTRY_TO_DELETE_NOT_FOUND);
                        }
                        string dn = GetProductDN(oldProduct.Name, conn);
                        DeleteEntryAndRelatedPermissions(dn, oldProduct.CognexUID, conn);
                    }
                    finally
                    {
                        SetLastChangeForDirectory(ProductsOU);
                    }
                }
                DoProductRemove(oldProduct, StatusOK);
            }
            catch (Exception ex)
            {
                DoProductRemove(oldProduct, ex.Message);

                throw;
            }
        }

        /// <summary>
        /// Delegates to DeleteProduct with no behavior of its own.
        /// </summary>
        public void DeleteProductSL(string id)
        {
            DeleteProduct(id);
        }

        /// <summary>
        /// Returns null when no product has the id and throws TOO_MANY_RESULTS when more than one
        /// does.
        /// </summary>
        public Cognex.NetworkServer.ServiceBase.Internal.CognexProduct GetProductByID(string id)
        {
            using (LDAPConnection conn = Client.LDAPConnectionFactory.GetRootConnection())
            {
                return SearchSingleProductByID(id, conn);
            }
        }

        /// <summary>
        /// The name is escaped so that filter characters in it match literally; "A(1)" becomes
        /// cn=A\281\29.
        /// </summary>
        public Cognex.NetworkServer.ServiceBase.Internal.CognexProduct GetProductByName(string name)
        {
            string filter = "(&(objectclass=cognexProduct)(cn=" + EscapeFilterValue(name) + "))";
            using (LDAPConnection conn = Client.LDAPConnectionFactory.GetRootConnection())
            {
                return SearchSingleProduct(filter, conn);
            }
        }

        /// <summary>
        /// Each listed product costs one more search to fill its releases.
        /// </summary>
        public List<Cognex.NetworkServer.ServiceBase.Internal.CognexProduct> GetProducts()
        {
            string filter = "objectclass=cognexProduct";
            using (LDAPConnection conn = Client.LDAPConnectionFactory.GetRootConnection())
            {
                return SearchProducts(filter, conn);
            }
        }

        private Cognex.NetworkServer.ServiceBase.Internal.CognexProduct SearchSingleProductByID(string id, LDAPConnection conn)
        {
            string filter = "cognexUID=" + EscapeFilterValue(id);
            return SearchSingleProduct(filter, conn);
        }

        /// <summary>
        /// Zero matches give null and one gives that product. Two or more, such as a UID stored on
        /// two entries, throw TOO_MANY_RESULTS.
        /// </summary>
        private Cognex.NetworkServer.ServiceBase.Internal.CognexProduct SearchSingleProduct(string filter, LDAPConnection conn)
        {
            List<Cognex.NetworkServer.ServiceBase.Internal.CognexProduct> products = SearchProducts(filter, conn);
            switch (products.Count)
            {
                case 0:
                    return null;
                case 1:
                    return products[0];
                default:
                    throw new CDSException(CDSException.TOO_MANY_RESULTS);
            }
        }

        /// <summary>
        /// Searches only the direct children of the products container, then runs one search per
        /// entry to fill Releases, so every returned product carries a release list.
        /// </summary>
        private List<Cognex.NetworkServer.ServiceBase.Internal.CognexProduct> SearchProducts(string filter, LDAPConnection conn)
        {
            var request = new SearchRequest("ou=ProductDirectory," + conn.Suffix, filter, System.DirectoryServices.Protocols.SearchScope.OneLevel, AllAttributes);
            SearchResponse response = SendSearchRequest(request, conn);

            List<Cognex.NetworkServer.ServiceBase.Internal.CognexProduct> products = new List<Cognex.NetworkServer.ServiceBase.Internal.CognexProduct>();
            foreach (SearchResultEntry entry in response.Entries)
            {
                Cognex.NetworkServer.ServiceBase.Internal.CognexProduct product = LDAPEntryToProduct(entry);
                product.Releases = GetProductReleases(product, conn);
                products.Add(product);
            }
            return products;
        }

        /// <summary>
        /// The search base is the product's own entry, so OneLevel returns its release children and
        /// not the product itself.
        /// </summary>
        private List<Cognex.NetworkServer.ServiceBase.Internal.CognexProductRelease> SearchProductReleases(string filter, string productName, LDAPConnection conn)
        {
            var request = new SearchRequest(GetProductDN(productName, conn), filter, SearchScope.OneLevel, AllAttributes);
            SearchResponse response = SendSearchRequest(request, conn);

            List<Cognex.NetworkServer.ServiceBase.Internal.CognexProductRelease> productReleases = new List<Cognex.NetworkServer.ServiceBase.Internal.CognexProductRelease>();
            foreach (SearchResultEntry entry in response.Entries)
            {
                productReleases.Add(LDAPEntryToProductRelease(entry));
            }
            return productReleases;
        }

        /// <summary>
        /// Features missing from the entry become an empty list, not null, and UpdateProduct's
        /// SequenceEqual relies on that. The caller fills Releases.
        /// </summary>
        private Cognex.NetworkServer.ServiceBase.Internal.CognexProduct LDAPEntryToProduct(SearchResultEntry entry)
        {
            string name = GetAttributeFirstValue(entry.Attributes[Name]);
            string cognexUID = GetAttributeFirstValue(entry.Attributes[CognexUIDAttribute]);
            var productImage = GetAttributeFirstValueByteArray(entry.Attributes[ProductImageAttribute]);
            List<string> supportedFeatures = GetAttributeValues(entry.Attributes[SupportedFeatureAttribute]) ?? new List<string>();

            Cognex.NetworkServer.ServiceBase.Internal.CognexProduct product = new Cognex.NetworkServer.ServiceBase.Internal.CognexProduct
            {
                Name = name,
                CognexUID = cognexUID,
                SupportedFeatures = supportedFeatures,
                ProductImage = productImage
            };
            return product;
        }

        private Cognex.NetworkServer.ServiceBase.Internal.CognexProductRelease LDAPEntryToProductRelease(SearchResultEntry entry)
        {
            string name = GetAttributeFirstValue(entry.Attributes[Name]);
            string cognexUID = GetAttributeFirstValue(entry.Attributes[CognexUIDAttribute]);
            // A stored date not in GeneralizedTimeFormat makes ParseExact throw, which fails the
            // whole product search that reached this entry. The invariant culture keeps the parse
            // independent of machine settings.
            DateTime productDate = DateTime.ParseExact(GetAttributeFirstValue(entry.Attributes[ProductDateAttribute]), GeneralizedTimeFormat, System.Globalization.CultureInfo.InvariantCulture);
            string productVersion = GetAttributeFirstValue(entry.Attributes[ProductVersionAttribute]);
            Cognex.NetworkServer.ServiceBase.Internal.CognexProductRelease productRelease = new Cognex.NetworkServer.ServiceBase.Internal.CognexProductRelease
            {
                Name = name,
                CognexUID = cognexUID,
                ProductDate = productDate,
                ProductVersion = productVersion
            };
            return productRelease;
        }

        /// <summary>
        /// Builds the DN from the raw name without escaping; "Widget" gives
        /// cn=Widget,ou=ProductDirectory,S where S is conn.Suffix.
        /// </summary>
        private string GetProductDN(string productName, LDAPConnection conn)
        {
            return Name + "=" + productName + ",ou=ProductDirectory," + conn.Suffix;
        }

        /// <summary>
        /// Nests the release under its product: release "1.0" of "Widget" gives
        /// cn=1.0,cn=Widget,ou=ProductDirectory,S.
        /// </summary>
        private string GetProductReleaseDN(string productName, Cognex.NetworkServer.ServiceBase.Internal.CognexProductRelease productRelease, LDAPConnection conn)
        {
            return Name + "=" + productRelease.Name + "," + GetProductDN(productName, conn);
        }

        /// <summary>
        /// Replaces the five characters that have meaning in an LDAP search filter with a backslash
        /// and their two-digit hex code, so "a*b" becomes a\2ab. Null and empty input are returned
        /// unchanged.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            StringBuilder escaped = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(c); break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Any exception from a subscriber is swallowed, so a notification cannot replace the
        /// operation's own result or exception.
        /// </summary>
        private void DoProductCreate(Cognex.NetworkServer.ServiceBase.Internal.CognexProduct product, string status)
        {
            try
            {
                ProductCreate?.Invoke(product, status);
            }
            catch (Exception) { }
        }

        private void DoProductChange(Cognex.NetworkServer.ServiceBase.Internal.CognexProduct oldProduct, Cognex.NetworkServer.ServiceBase.Internal.CognexProduct newProduct, string status)
        {
            try
            {
                ProductChange?.Invoke(oldProduct, newProduct, status);
            }
            catch (Exception) { }
        }

        private void DoProductRemove(Cognex.NetworkServer.ServiceBase.Internal.CognexProduct product, string status)
        {
            try
            {
                ProductRemove?.Invoke(product, status);
            }
            catch (Exception) { }
        }

    }
}
