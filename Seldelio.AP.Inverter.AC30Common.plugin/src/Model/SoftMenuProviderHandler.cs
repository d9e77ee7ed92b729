using Seldelio.AP.Common;
using Seldelio.AP.Common.SoftParameters;
using System;
using System.Linq;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    abstract class SoftMenuProviderHandler
    {
        protected SoftMenuProviderHandler successor;

        public abstract bool GetSoftMenus();

        public void SetSuccessor(SoftMenuProviderHandler successor)
        {
            this.successor = successor;
        }
    }

    class SoftMenuProviderV2 : SoftMenuProviderHandler 
    {
        private ParameterMenuManager menuManager;

        public SoftMenuProviderV2(ParameterMenuManager menuManager)
        {
            this.menuManager = menuManager;
        }

        public override bool GetSoftMenus()
        {
            ISoftParameterRepository2 softRepository = this.menuManager.seldelioSystemInstance.GetAC30Common().GetSoftParameterRepository(this.menuManager.parameterSetProvider) as ISoftParameterRepository2;
            // With no V2 repository, the request is passed to the successor if there is one; the
            // counters below are then left untouched.
            if (softRepository == null && this.successor != null)
                return this.successor.GetSoftMenus();

            this.menuManager.topMenuDefined = false;
            // Menu item IDs start at 10000 on every rebuild, so the same repository yields the
            // same IDs each time.
            this.menuManager.softMenuMenuItemStartId = 10000;

            if (softRepository == null)
                return false;

            this.menuManager.softParameterMenuItems.Clear();
            foreach (ISoftMenu parentMenu in softRepository.SoftMenus)
            {
                bool hasValidity = parentMenu.SoftMenuValidity != null
                && parentMenu.SoftMenuValidity.ValidityMaskDictionary != null;
                if (!hasValidity)
                {
                    continue;
                }

                foreach (string softMenuType in Enum.GetNames(typeof(SoftMenuType)))
                {
                    // The ID is taken before validity is known; the else branch gives it back, so
                    // accepted top-level menus get consecutive IDs.
                    MenuItem menu = new MenuItem(parentMenu, softMenuType, this.menuManager.softMenuMenuItemStartId++, -1);

                    // A ValidityId of -1 means this menu type does not apply to this parent; it
                    // gets no item, no children and no rule.
                    if (menu.ValidityId != -1)
                    {

                        if (softMenuType == SoftMenuType.DriveConfiguration.ToString())
                        {
                            this.menuManager.topMenuDefined = true;
                        }

                        this.menuManager.softParameterMenuItems.Add(menu);
                        CreateSoftHierarchy(menu.Id, parentMenu, softRepository, softMenuType);
                        // One rule is added per accepted menu, with the mask as its ID string; for
                        // mask 6 the expression is "((1 << T1090) & 6)".
                        AddValidityRule(menu.ValidityId.ToString());
                    }
                    else
                    {
                        // Child items numbered by CreateSoftHierarchy keep their IDs; only this
                        // unused top-level ID is returned.
                        this.menuManager.softMenuMenuItemStartId -= 1;
                    }
                }
            }
            return true;
        }

        private void AddValidityRule(string validityRuleMask)
        { 
            IValidityRuleManager1 validityRuleManager1 = ((DeviceParameterSetProvider)this.menuManager.parameterSetProvider).ValidityRuleManager as IValidityRuleManager1;
            IValidityRule rule = new ValidityRule();
            rule.IdString = validityRuleMask;
            rule.expression = string.Concat("((1 << T1090) & ", validityRuleMask, ")");
            validityRuleManager1.AddRule(rule);
        }

        private void CreateSoftHierarchy(int parentId, ISoftMenu parent, ISoftParameterRepository2 repository, string softMenuType)
        {
            foreach (ISoftMenu child in parent.MenuChildren)
            {
                MenuItem childMenuItem = new MenuItem(child, softMenuType, this.menuManager.softMenuMenuItemStartId++, parentId);

                this.menuManager.softParameterMenuItems.Add(childMenuItem);
                CreateSoftHierarchy(childMenuItem.Id, child, repository, softMenuType);
            }

            foreach (ISoftMenu parameterChild in parent.ParameterChildren)
            {
                // A parameter child is recorded in the alias map only if the repository has a
                // matching ISoftParameter2, but it gets a menu item either way.
                if ((repository.SoftParameters.Where(s => s.Tag == parameterChild.ParameterTag).FirstOrDefault()) is ISoftParameter2 param)
                {
                    if (param.IsAliasParameter || param.Tag == 1900)
                    {
                        //Overlay parameters can be pointed to by 2 different parameters
                        if (!this.menuManager.aliasedParameters.ContainsKey(param.Tag))
                        {
                            this.menuManager.aliasedParameters.Add(param.Tag, param.OverlayParameterTag.Value);
                        }
                    }
                }
                
                MenuItem menu = new MenuItem(parameterChild, softMenuType, this.menuManager.softMenuMenuItemStartId++, parentId);

                this.menuManager.softParameterMenuItems.Add(menu);
            }
        }
    }
}
