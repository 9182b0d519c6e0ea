/*
 * Records, for one project resource, which conditions stand in the way of deleting it: open
 * elsewhere, open locally, contained in layouts, or held in the info browser archive.
 */
using SymeLor.GeoMarketing.Api;
using System;


namespace SymeLor.GeoMarketing.Gui
{
    internal class ResourceDeleteDeniedDescriptor
    {
		/// <summary> Hier können prinzipiell alle typischen Löschhindernisse vermerkt werden.
		/// </summary>
		public ProjectResource Resource;
		public Boolean IsOpenElseWhere;
		public Boolean IsOpenLocal;
        public Layout[] ContainingLayouts;
        public Boolean IsInInfoBrowserArchiv;
        /// <summary>
        /// The values are stored as passed; the layouts array is shared with the caller, not
        /// copied, and null is not rejected.
        /// </summary>
        public ResourceDeleteDeniedDescriptor(ProjectResource xResource, Boolean xIsOpenElseWhere, Boolean xIsOpenLocal, Layout[] xContainingLayouts, bool isInInfoBrowserArchiv)
        {
            Resource = xResource;
            IsOpenElseWhere = xIsOpenElseWhere;
            IsOpenLocal = xIsOpenLocal;
            ContainingLayouts = xContainingLayouts;
            IsInInfoBrowserArchiv = isInInfoBrowserArchiv;
        }
    }
}
