/*
 * Chooses an ICreationTemplate for a business entity from its type and, for organization units,
 * from its sub-type. Merchants get MerchantCreationTemplate; Standard, Root and Reseller
 * organization units get their matching templates; anything else throws InvalidOperationException.
 * Each template only fixes CreateAsRoot in its constructor behind a private setter, and
 * RootOrgCreationTemplate is the only one that sets it to true.
 */
using System;

namespace Telsarel.Fortress.Libraries.Entities.Security.Utilities
{
    /// <summary>
    /// CreationTemplateFactory is a tool for getting Telsarel.Fortress BusinessEntity 
    /// </summary>
    public static class CreationTemplateFactory
    {
        /// <summary>
        /// This takes a Telsarel.Fortress BusinessEntity and checks the BusinessEntitySubTypeId to decide on which template to send back.
        /// </summary>
        /// <param name="be">Telsarel.Fortress.Entities.BusinessEntity</param>
        /// <returns>ICreationTemplate</returns>
        public static ICreationTemplate GetCreationTemplate(BusinessEntity be)
        {
            // The int type id is cast to BusinessEntityTypeEnum, so a number with no matching case
            // falls through to the default branch.
            switch ((BusinessEntityTypeEnum)be.BusinessEntityTypeId)
            {
                case BusinessEntityTypeEnum.Merchant:
                    return new MerchantCreationTemplate();
                case BusinessEntityTypeEnum.OrganizationUnit:
                    // The sub-type is compared as an int with OrgSubType values and is read only
                    // for organization units.
                    switch (be.BusinessEntitySubTypeId)
                    {
                        case (int)OrgSubType.Standard:
                            return new StandardOrgCreationTemplate();
                        case (int)OrgSubType.Root:
                            return new RootOrgCreationTemplate();
                        case (int)OrgSubType.Reseller:
                            return new ResellerOrgCreationTemplate();
                        default:
                            throw new InvalidOperationException("The OrganizationUnit type is not recognized.");
                    }
                default:
                    // Types other than Merchant and OrganizationUnit land here and get the same
                    // message as an unrecognized sub-type.
                    throw new InvalidOperationException("The OrganizationUnit type is not recognized.");
            }
        }
    }

    public class MerchantCreationTemplate : ICreationTemplate
    {
        public bool CreateAsRoot { get; private set; }

        public MerchantCreationTemplate()
        {
            CreateAsRoot = false;
        }
    }

    public class ResellerOrgCreationTemplate : ICreationTemplate
    {
        public bool CreateAsRoot { get; private set; }

        public ResellerOrgCreationTemplate()
        {
            CreateAsRoot = false;
        }
    }

    public class RootOrgCreationTemplate : ICreationTemplate
    {
        public bool CreateAsRoot { get; private set; }

        public RootOrgCreationTemplate()
        {
            CreateAsRoot = true;
        }
    }

    public class StandardOrgCreationTemplate : ICreationTemplate
    {
        public bool CreateAsRoot { get; private set; }

        public StandardOrgCreationTemplate()
        {
            CreateAsRoot = false;
        }
    }
}
