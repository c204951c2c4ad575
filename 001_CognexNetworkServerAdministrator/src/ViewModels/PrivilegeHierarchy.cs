using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.Administrator.Client.Service;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    /// <summary>
    /// Rebuilds a privilege tree in place across calls, keeping existing nodes so their UI state
    /// survives; the map indexes every node by UID.
    /// </summary>
    public class PrivilegeHierarchy : IDisposable
    {
        #region Construction
        public PrivilegeHierarchy()
        {
            _hierarchyRoot = new ObservableCollection<PrivilegeHierarchyItem>();
        }
        #endregion

        class TreeMapItem
        {
            public bool IsVisited;
            public PrivilegeHierarchyItem Item;
            public TreeMapItem(bool visited, PrivilegeHierarchyItem item)
            {
                IsVisited = visited;
                Item = item;
            }
        }

        #region Methods
        public void CreatePrivilegeHierarchy(IEnumerable<CognexPrivilege> privileges)
        {
            _hierarchyRoot.Clear();
            // All flags are reset, then each privilege present marks its entry as visited; entries
            // left unvisited are pruned afterwards.
            ClearFlags();
            // With no privileges the map is emptied, but _root is kept, so CreatePrivilegeList
            // still reads the old tree.
            if (privileges.Count() == 0) // Handle tree with no privileges installed
            {
                _privilegeInTree.Clear();
                return;
            }

            foreach (CognexPrivilege privilege in privileges)
            {
                // Check if we already have the privilege in our tree.
                if (_privilegeInTree.ContainsKey(privilege.CognexUID))
                {
                    // Only privileges with the custom flag are checked for changed names or
                    // descriptions; others are kept unchanged.
                    if (privilege.Flags == CognexPrivilege.CustomFlag)
                    {
                          CheckPrivilegeForModifications(privilege);
                    }

                    _privilegeInTree[privilege.CognexUID].IsVisited = true;
                    continue; // Nothing to do anymore
                }

                // So we did not find the entry , check if we need to create the root node. 
                else if(string.Empty == privilege.ParentCognexUID)
                {
                    _root = new PrivilegeHierarchyItem(privilege,false,this);
                    _privilegeInTree.Add(privilege.CognexUID, new TreeMapItem(true,_root));
                }

                // Create the first node of a list and go until the root item. The loop automatically sets the first node
                // to the current item and searches the next parent node until the tree structure is completely rebuilt.
                else
                {
                    // The parent must be found in the same input, or CreateChainUntilRoot throws. A
                    // chain that reaches a root not yet in the tree returns that root's new node.
                    PrivilegeHierarchyItem firstNodeInChain = CreateChainUntilRoot(privileges, privilege);
                    if (firstNodeInChain != null)
                    {
                        this._root = firstNodeInChain;
                        _privilegeInTree.Add(firstNodeInChain.Id, new TreeMapItem(true, firstNodeInChain));
                    }
                }
            }

            DeleteMissingPrivileges();

            // The visible collection holds exactly the one root, added after pruning.
            _hierarchyRoot.Add(_root);
        }

        private void CheckPrivilegeForModifications(CognexPrivilege privilege)
        {
            bool update = false;

            // Only update visible elements.
            for (int i = 0; i < privilege.PrivilegeNames.Count; i++)
            {
                // Indexes the stored lists by the incoming count, so the stored list must be at
                // least as long as the incoming one.
                if (!string.Equals(_privilegeInTree[privilege.CognexUID].Item.Privilege.PrivilegeNames[i], privilege.PrivilegeNames[i]))
                {
                    update = true;
                    break;
                }    
            }

            // Only update visible elements.
            if (update == false)
            {
                for (int i = 0; i < privilege.PrivilegeDescriptions.Count; i++)
                {
                    if (!string.Equals(_privilegeInTree[privilege.CognexUID].Item.Privilege.PrivilegeDescriptions[i],
                        privilege.PrivilegeDescriptions[i]))
                    {
                        update = true;
                        break;
                    }
                }
            }

            if (update)
            {
                _privilegeInTree[privilege.CognexUID].Item.Update(privilege);
            }
        }

        /// Run over the map and delete all entries without a privilege
        private void DeleteMissingPrivileges()
        {
            var deleteItems = from p in _privilegeInTree
                              where p.Value.IsVisited == false
                              select p;
            // Copied to an array first because the loop removes entries from the dictionary being
            // queried.
            foreach (var p in deleteItems.ToArray())
            {
                // The parent entry may be gone already (removed in this pass, or the root, whose
                // parent id is empty); the node then leaves the tree with it.
                TreeMapItem parentEntry;
                if (_privilegeInTree.TryGetValue(p.Value.Item.ParentId, out parentEntry))
                    parentEntry.Item.Privileges.Remove(p.Value.Item);
                _privilegeInTree.Remove(p.Key);
            }
        }

        /// <summary>
        /// Links a privilege into the tree, creating parent nodes up to the root where needed.
        /// </summary>
        /// <param name="privileges">All privileges.</param>
        /// <param name="currentItem">Privilege to link into the tree.</param>
        /// <param name="currentNode">Node already created for currentItem further down the chain, if any.</param>
        /// <returns>The new root node if the chain reached a root not yet in the tree, or null if the privilege was attached to an existing node.</returns>
        private PrivilegeHierarchyItem CreateChainUntilRoot(IEnumerable<CognexPrivilege> privileges, CognexPrivilege currentItem, PrivilegeHierarchyItem currentNode = null)
        {
            // Linear search over the whole input on each level, so deep chains cost one scan per
            // level.
            CognexPrivilege parentPrivilege = GetPrivilegeByUID(privileges, currentItem.ParentCognexUID);

            if (parentPrivilege == null)
                throw new CDSException("Data corruption detected!");

            PrivilegeHierarchyItem current = currentNode ?? new PrivilegeHierarchyItem(currentItem,false,this);

            // If the parent is already in the tree, the node is attached there, and null tells the
            // caller nothing more is needed.
            if (_privilegeInTree.ContainsKey(parentPrivilege.CognexUID))
            {
                _privilegeInTree[parentPrivilege.CognexUID].Item.Privileges.Add(current);
                _privilegeInTree.Add(currentItem.CognexUID, new TreeMapItem(true,current));
                return null;
            }
            else
            {
                var newParent = new PrivilegeHierarchyItem(parentPrivilege, false, this);

                newParent.Privileges.Add(current);
                _privilegeInTree.Add(current.Id, new TreeMapItem(true, current));

                // A new parent that is the root is returned for the caller to make _root and record
                // in the map; any other new parent is linked in by the next step, holding its child.
                if (parentPrivilege.ParentCognexUID == string.Empty)
                    return newParent;
                else
                    return CreateChainUntilRoot(privileges, parentPrivilege, newParent);
            }
        }

        private CognexPrivilege GetPrivilegeByUID(IEnumerable<CognexPrivilege> privileges, string uid)
        {
            foreach (CognexPrivilege p in privileges)
            {
                if (string.Equals(p.CognexUID, uid))
                    return p;
            }

            return null;
        }

        private void ClearFlags()
        {
            foreach (var p in _privilegeInTree)
                p.Value.IsVisited = false;
        }

        public void Dispose()
        {
            this._hierarchyRoot.Clear();
            this._privilegeInTree.Clear();
        }
        #endregion

        #region Properties
        public ObservableCollection<PrivilegeHierarchyItem> RootPrivilege
        {
            get { return _hierarchyRoot; }

        }
        #endregion

        #region Methods

        internal List<string> CreatePrivilegeList()
        {
            List<string> result = new List<string>();
            // Empty until a root privilege has been seen.
            if (_root != null)
                _root.FillListWithOwnedPrivileges(result);
            return result;
        }

        #endregion

        #region Fields

        PrivilegeHierarchyItem _root;
        ObservableCollection<PrivilegeHierarchyItem> _hierarchyRoot;

        private Dictionary<string, TreeMapItem> _privilegeInTree = new Dictionary<string, TreeMapItem>();

        public bool IsDirty { get; set; }

        public PrivilegeHierarchyItem GetPrivilege(string key)
        {
            if (_privilegeInTree.ContainsKey(key))
                return _privilegeInTree[key].Item;

            return null;
        }
        #endregion
    }
}
