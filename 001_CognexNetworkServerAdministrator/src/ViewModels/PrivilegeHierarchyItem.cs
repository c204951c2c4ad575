/*
 * Represents one node of a privilege tree for a view, holding whether the privilege is owned and
 * whether that ownership came from an owned ancestor (Propagated). The display name and
 * description come from per-language dictionaries, tried in the UI language, then the default
 * language, then a fallback. UpdateOwnership loads state top-down from a list of full names, and
 * PropagateDown pushes a node's state to its descendants. PropagateUp clears the ancestors of an
 * unowned node, and FillListWithOwnedPrivileges turns the tree back into names. Nodes find their
 * parent node by id through the shared PrivilegeHierarchy, whose IsDirty flag only the Owned
 * setter sets within this class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Cognex.NetworkServer.Administrator.Client.Helpers;
using Cognex.NetworkServer.ServiceBase.Internal;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Cognex.NetworkServer.Administrator.Client.Framework;
using Cognex.NetworkServer.Administrator.Client.Service;
using Cognex.NetworkServer.Administrator.Client.ViewModels.Dialogs;
using System.Windows.Controls;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    public class PrivilegeHierarchyItem : ViewModelBase
    {
        private bool _owned;
        private bool _propagated;
        private CognexPrivilege _privilege;
        private List<PrivilegeHierarchyItem> _subPrivileges;
        /// <summary>
        /// This is the containing hierarchy, not the parent node: it answers GetPrivilege lookups
        /// by id and receives the dirty flag.
        /// </summary>
        private PrivilegeHierarchy _parent;
        private Dictionary<string, string> _localizedPrivilegeNames;
        private Dictionary<string, string> _localizedPrivilegeDescription;

        /// <summary>
        /// Children start empty and are added by the caller through Privileges; ownership is
        /// written to the field, so building a node never marks the hierarchy dirty.
        /// </summary>
        public PrivilegeHierarchyItem(CognexPrivilege privilege, bool owned, PrivilegeHierarchy parent)
        {
            _privilege = privilege;
            _owned = owned;
            _subPrivileges = new List<PrivilegeHierarchyItem>();                       
            _parent = parent;
            _localizedPrivilegeDescription = LocalizationHelper.ConvertToLocalizationDictionary(privilege.PrivilegeDescriptions);
            _localizedPrivilegeNames = LocalizationHelper.ConvertToLocalizationDictionary(privilege.PrivilegeNames);
        }

        /// <summary>
        /// Replaces the privilege data and its localized text but keeps ownership, propagation and
        /// children as they are.
        /// </summary>
        public void Update(CognexPrivilege privilege)
        {
            _privilege = privilege;
            _localizedPrivilegeDescription = LocalizationHelper.ConvertToLocalizationDictionary(privilege.PrivilegeDescriptions);
            _localizedPrivilegeNames = LocalizationHelper.ConvertToLocalizationDictionary(privilege.PrivilegeNames);
        }

        /// <summary>
        /// Keys are looked up upper-cased: with UI language "de" the entry "DE" wins, otherwise the
        /// default language's entry, otherwise defaultName.
        /// </summary>
        public string GetLocalizedNameFromDictionary(Dictionary<string, string> dict, string defaultName)
        {
            string uiLanguage = LocalizationHelper.GetUILanguage().ToUpper();
            string defaultLanguage = LocalizationHelper.DefaultLanguage.ToUpper();
            if (dict.ContainsKey(uiLanguage))
            {
                return dict[uiLanguage];
            }
            else if (dict.ContainsKey(defaultLanguage))
            {
                return dict[defaultLanguage];
            }
            else
            {
                return defaultName;
            }
        }
        public string Name
        {
            get
            {
                var localizedName = GetLocalizedNameFromDictionary(_localizedPrivilegeNames, _privilege.Name);

                // Custom privileges also show their raw name, e.g. localized "Export" with name
                // "EXP" gives "Export (EXP)".
                if (_privilege.Flags == CognexPrivilege.CustomFlag)
                {
                    return string.Format("{0} ({1})", localizedName, _privilege.Name);
                }
                else
                {
                    return localizedName;
                }
            }
        }

        public string Description
        {
            get
            {
                   return GetLocalizedNameFromDictionary(_localizedPrivilegeDescription, String.Empty);                
            }
        }

        public CognexPrivilege Privilege
        {
            get { return _privilege; }
        }

        public List<PrivilegeHierarchyItem> Privileges
        {
            get { return _subPrivileges; }
        }

        public bool HasSubPrivileges
        {
            get { return _subPrivileges != null && _subPrivileges.Count > 0; }
        }

        public string Id
        {
            get { return _privilege.CognexUID; }
        }

        public string ParentId
        {
            get { return _privilege.ParentCognexUID; }
        }

        /// <summary>
        /// True when the node is owned only because an ancestor is; changing it never marks the
        /// hierarchy dirty.
        /// </summary>
        public bool Propagated
        {
            get { return _propagated; }
            set 
            {
                if (_propagated != value)
                {
                    _propagated = value;
                    RaisePropertyChanged("Propagated");
                }
            }
        }

        public bool Owned
        {
            get
            {
                return _owned;
            }
            set
            {
                if (_owned != value)
                {
                    _owned = value;
                    // Only this setter marks the hierarchy dirty; the tree-walking methods write
                    // _owned directly, so loading or cascading does not count as a user edit.
                    _parent.IsDirty = true;
                    RaisePropertyChanged("Owned");
                }
            }
        }

        /// <summary>
        /// Adds only the topmost owned node of each branch, because an owned node stops the
        /// descent: owned A with owned children B and C yields just A's FullName.
        /// </summary>
        internal void FillListWithOwnedPrivileges(List<string> privilegeList)
        {
            if (_owned)
            {
                privilegeList.Add(_privilege.FullName);
            }
            else if (HasSubPrivileges)
            {
                foreach (var privilege in Privileges)
                {
                    privilege.FillListWithOwnedPrivileges(privilegeList);
                }
            }            
        }

        /// <summary>
        /// The node is handled before its children, so each child checks its parent's already
        /// updated Owned value; one listed ancestor therefore marks its whole subtree owned and
        /// Propagated.
        /// </summary>
        internal void UpdateOwnership(List<string> ownedPrivileges)
        {
            _owned = ownedPrivileges.Contains(Privilege.FullName);
            RaisePropertyChanged("Owned");
            // A node starts as not inherited; it is marked again below if its parent owns it.
            Propagated = false;
            if (!_owned)
            {
                //Check active parent
                var parent = _parent.GetPrivilege(this.ParentId);
                if (parent != null)
                {
                    if (parent.Owned)
                    {
                        _owned = true;
                        RaisePropertyChanged("Owned");
                        Propagated = true;
                    }
                }
            }
            if (HasSubPrivileges)
            {
                foreach (var subPrivilege in Privileges)
                {
                    subPrivilege.UpdateOwnership(ownedPrivileges);
                }
            }
        }

        /// <summary>
        /// An unowned child means its parent is no longer wholly owned, so each ancestor is cleared
        /// through the Owned setter, marking the hierarchy dirty, and the walk continues until no
        /// parent is found.
        /// </summary>
        public void PropagateUp()
        {
            if (!Owned)
            {
                //Check active parent
                if (_parent != null)
                {
                    var parent = _parent.GetPrivilege(this.ParentId);
                    if (parent != null)
                    {
                        parent.Owned = false;
                        parent.Propagated = false;
                        parent.PropagateUp();
                    }
                }
            }
        }

        /// <summary>
        /// The node's state is read once: if owned, every descendant is forced owned and only those
        /// not owned before are marked Propagated; if unowned, only inherited ownership is cleared
        /// and explicit ownership is kept.
        /// </summary>
        internal void PropagateDown()
        {
            var owned = Owned;
            foreach (var privilege in Privileges)
            {
                if (owned)
                {
                    if (!privilege.Owned)
                    {
                        privilege.Propagated = true;
                    }
                    privilege._owned = true;
                    privilege.RaisePropertyChanged("Owned");
                }
                else
                {
                    if (privilege.Propagated)
                    {
                        privilege._owned = false;
                        privilege.RaisePropertyChanged("Owned");
                    }
                    privilege.Propagated = false;
                }
                if (privilege.HasSubPrivileges)
                {
                    privilege.PropagateDown();
                }
            }
        }
    }
}
