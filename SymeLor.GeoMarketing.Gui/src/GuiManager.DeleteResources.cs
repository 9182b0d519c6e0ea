using System;
using System.Collections.Generic;
using System.Globalization;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;

using Infragistics.Win.UltraWinToolbars;
using System.Windows.Forms;
using SymeLor.GeoMarketing.RegioControls;
using System.Collections;
using System.Collections.ObjectModel;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Rfg GUI-specific utilitles related to project management (projects, documents, layouts, layers, ...)
    /// </summary>
    partial class GuiManager
    {
        /// <summary>
        /// Deletes the selected layer resources from the down resource tree.
        /// </summary>
        internal bool mcDeleteResources(string[] Keys)
        {
            // Returns true only when deletion succeeded and no resource was refused.
            bool result = false;
            frmPreDeleteResources preDelete = new frmPreDeleteResources();
            System.Collections.ArrayList toBeDeleted = new System.Collections.ArrayList();
            System.Collections.ArrayList deleteDenied = new System.Collections.ArrayList();

            // An empty key list counts as success and shows no dialog.
            if (Keys.Length == 0)
                return true;

            // RGE-1237 first check selected resources: do not notify about fragments,
            // if parent is selected as well..
            Collection<string> selectedKeys = new Collection<string>();
            for(int i=0; i< Keys.Length; i++)
            {
                // A layer is dropped from the list when another selected layer is a member of it,
                // so only the outer layer is reported.
                ProjectResource prj = _Application.Project.GetResource(Keys[i]);

                if (prj is Layer)
                {
                    Layer lyr = (Layer)prj;

                    bool alreadyOwnerPresent = false;
                    // The inner loop includes j == i, so the result also depends on what
                    // IsMemberLayerOf returns for a layer and itself.
                    for (int j = 0; j < Keys.Length; j++)
                    {
                        ProjectResource innerPrj = _Application.Project.GetResource(Keys[j]);

                        if (innerPrj is Layer)
                        {
                            Layer innerLyr = (Layer)innerPrj;

                            if (lyr.IsMemberLayerOf(innerLyr))
                            {
                                alreadyOwnerPresent = true;
                                break;
                            }
                        }
                    }

                    if (!alreadyOwnerPresent)
                        selectedKeys.Add(Keys[i]);
                }
                else
                    selectedKeys.Add(Keys[i]);
            }


            // preDelete
            ProjectResource[] resources = new ProjectResource[selectedKeys.Count];
            for (int i = 0; i < selectedKeys.Count; i++)
            {
                resources[i] = _Application.Project.GetResource(selectedKeys[i]);
            }

            // The dialog receives the reduced set; the keys actually deleted come from its
            // DocumentKeysToDelete.
            preDelete.Init(resources);

            // check if the resource could be deleted otherwise
            preDelete.StartPosition = FormStartPosition.CenterParent;
            preDelete.ShowDialog(_mainForm);
            // Cancel stops before anything is deleted and before the layout scan.
            if (preDelete.DialogResult == DialogResult.Cancel)
            {
                preDelete.Dispose();
                return false;
            }

            // check which layouts are affected by deleting layers
            // hence, prepare the ui to let the user know
            List<Hashtable> layoutsLayer = new List<Hashtable>();
            // layoutsLayer and layoutsList share indexes, so entry j of one belongs to entry j of
            // the other.
            List<Layout> layoutsList = new List<Layout>();
            foreach (Layout layout in _Application.Project.Layouts)
            {
                // Contained layers are read once before deleting, so all candidates are checked
                // against the same state.
                layoutsLayer.Add(layout.GetContainedLayers(null));
                layoutsList.Add(layout);
            }

            // delete the selected resources
            ResourceDeleteDeniedDescriptor descr = null;
            for (int i=0; i<preDelete.DocumentKeysToDelete.Length; i++)
            {
                ProjectResource toDelete = _Application.Project.GetResource(preDelete.DocumentKeysToDelete[i]);
                // A resource open elsewhere is refused and the remaining resources are still
                // processed.
                if (toDelete.IsOpenElsewhere)
                {
                    descr = new ResourceDeleteDeniedDescriptor(toDelete, true, false, null,false);
                    deleteDenied.Add(descr);
                    continue;
                }

                // on external modules, there is no local image - nothing to delete, because the external module was not
                // destroyed/disposed yet! So ignore the 'isLocalOpen' return value in that specific case
                if ((_externalModuleManager.IsResourceOnlyLoadedExernally(toDelete) == false) || _externalModuleManager.IsResourceDeleteDeniedExternally(toDelete))
                {
                    // edited local image is open and was not disposed (still in use)
                    if (toDelete.IsLocalOpen)
                    {
                        descr = new ResourceDeleteDeniedDescriptor(toDelete, false, true, null,false);
                        deleteDenied.Add(descr);
                        continue; 
                    }
                }

                if (toDelete is Layer)
                {
                    List<Layer> containedLayers = new List<Layer>();
                    Layer layer = (Layer)toDelete;

                    // get a list of contained layers
                    AddLayerRecursive(containedLayers, layer);

                    // check if a layout contains the resource/layer to be deleted
                    // and put this information to the list
                    List<Layout> layoutReferences = new List<Layout>();
                    // A layout is listed once even when several related layers appear in it,
                    // because of the break below.
                    for (int j = 0; j < layoutsLayer.Count; j++)
                    {
                        foreach (Layer containedLayer in containedLayers)
                        {
                            if (layoutsLayer[j].ContainsKey(containedLayer.Key))
                            {
                                layoutReferences.Add(layoutsList[j]);
                                break;
                            }
                        }
                    }

                    if (layoutReferences.Count > 0)
                    {
                        descr = new ResourceDeleteDeniedDescriptor(toDelete, false, false, layoutReferences.ToArray(), false);
                        deleteDenied.Add(descr);
                        continue;
                    } 
                }

                // External modules are notified only for resources that passed every check and
                // will be deleted.
                _externalModuleManager.BeforeDelete(toDelete);
                toBeDeleted.Add(toDelete);
            }

            preDelete.Dispose();

            try
            {
                // All remaining resources are deleted in one call; on failure none of them are
                // reported as refused.
                _Application.Project.DeleteResources((ProjectResource[])(toBeDeleted.ToArray(typeof (ProjectResource))), false);
                result = true;
            }
            catch (System.InvalidOperationException ex)
            {
                // The specific error text is matched case-insensitively to show a clearer message;
                // other failures stay silent.
                if (ex.Message.ToLower(CultureInfo.InvariantCulture).Equals("err_deleteopen"))
                    GuiMessages.ShowMessage(StringTable.Get("DependentLayerIsOpen"));
                result = false;
            }
            catch
            {
                result = false;
            }

            // after pre delete is done, notify the user about failed deleting of file-resources
            // for e.g. linked layers or files which are open (elsewhere)
            if (deleteDenied.Count > 0)
            {
                frmDeleteResourcesDenied frmResourcesDeleteDenied = new frmDeleteResourcesDenied();
                frmResourcesDeleteDenied.Init(deleteDenied);
                frmResourcesDeleteDenied.StartPosition = FormStartPosition.CenterParent;
                frmResourcesDeleteDenied.ShowDialog(_mainForm);
                frmResourcesDeleteDenied.Dispose();
            }

            return (result == true) && (deleteDenied.Count == 0);
        }

        /// <summary>
        /// Collects the layer and, recursively, its owner and alternative owner layers; a layer
        /// reached by two paths is added twice.
        /// </summary>
        private void AddLayerRecursive(List<Layer> list, Layer layer)
        {
            list.Add(layer);

            if (layer.OwnerLayer != null)
            {
                AddLayerRecursive(list, layer.OwnerLayer);
            }

            foreach (Layer altOwnerLayer in layer.AlternativeOwnerLayers)
            {
                AddLayerRecursive(list, altOwnerLayer);
            }
            
        }
    }
}
