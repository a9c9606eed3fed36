/*
 * Gives static access to the default search targets, kept in a sticky list, and to the default
 * template. Reading the targets checks licensed features: with search targets unlicensed it
 * returns a new empty list, and with exemption codes unlicensed it clears the codes of each
 * returned target. The template methods pass straight through to TemplateHelper.
 */
using System.Collections.Generic;

namespace RapidRedact.SearchTargets
{
    public static class SearchTargetsHelper
    {
        private static readonly StickySearchTargetList StickyTargets  = new StickySearchTargetList("Default search targets");

        public static string NoTemplateName
        {
            get { return TemplateHelper.NoTemplateName; }
        }

        public static List<SearchTarget> GetStickySearchTargets()
        {
            if (!Feature.SearchTargets.Licensed)
                return new List<SearchTarget>();

            var searchTargets = StickyTargets.Value;
            // Clears the codes on the returned target objects; the list is returned either way.
            if (!Feature.ExemptionCodes.Licensed)
                ClearExemptionCodes(searchTargets);

            return searchTargets;
        }

        /// <summary>
        /// Stores without any licence check; the checks apply only when reading.
        /// </summary>
        public static void SetStickySearchTargets(List<SearchTarget> searchTargets)
        {
            StickyTargets.Value = searchTargets;
        }

        public static Template GetStickyTemplate()
        {
            return TemplateHelper.GetStickyTemplate();
        }

        public static void SetStickyTemplate(Template template)
        {
            TemplateHelper.SetStickyTemplate(template);
        }

        private static void ClearExemptionCodes(List<SearchTarget> searchTargets)
        {
            foreach (var searchTarget in searchTargets)
            {
                searchTarget.ClearExemptionCodes();
            }
        }
    }
}
