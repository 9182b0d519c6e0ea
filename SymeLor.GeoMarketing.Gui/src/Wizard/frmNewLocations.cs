/*
 * A modal dialog where the user builds the list of new locations for a Huff calculation.
 * Initialize seeds the list and must run before the dialog is shown, because the handlers use the
 * names, closing indices and locator it stores. For each entry, CheckAddress validates the name
 * and address and geocodes them; bAdd or bRelocate then appends the result, and GetNewLocations
 * returns the list once the dialog closes. _locations and the items of chkNewLocations are kept in
 * the same order. _itemCheckHandlerEnabled keeps the select-all box from being recomputed while
 * the code changes check states in bulk.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api.Geocoding;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    public partial class frmNewLocations : DefaultModalFormBase
    {
        /// <summary>
        /// Set into nudAttraction by Initialize; when the attraction box is disabled, every added
        /// location gets this value, 100.
        /// </summary>
        private const double DEFAULT_ATTRACTION = 100.0;

        /// <summary>
        /// The list that GetNewLocations returns; each entry has a matching item in chkNewLocations
        /// at the same position.
        /// </summary>
        private List<Location> _locations;
        /// <summary>
        /// CheckAddress rejects a new name that is equal to any of these; bRelocate also passes
        /// them to the relocation dialog.
        /// </summary>
        private string[] _oldLocationNames;
        /// <summary>
        /// Passed to the relocation dialog together with the indices already taken as relocation
        /// sources.
        /// </summary>
        private int[] _closingLocations;

        /// <summary>
        /// Set to false while the code checks or rebuilds many items, so that
        /// chkNewLocations_ItemCheck does not write back into chkSelectAll for each one.
        /// </summary>
        private bool _itemCheckHandlerEnabled = true;

        IAddressLocator _locator;

        public frmNewLocations()
        {
            InitializeComponent();

            initDialog();
        }

        private void initDialog()
        {
            this.ShowInTaskbar = false;
            this.HelpTopic = "huff-modell_berechnen.htm";
            this.Text = GuiManager.StringTable.Get("Huff_NewLocationsDialogName");
            btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
            btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
            bAdd.Text = GuiManager.StringTable.Get("Huff_ButtonText_Add");
            bRelocate.Text = GuiManager.StringTable.Get("Huff_ButtonText_Relocate");
            bRemove.Text = GuiManager.StringTable.Get("ButtonText_RemoveSelection");
            lAttractivity.Text = GuiManager.StringTable.Get("Huff_Attraction");
            lName.Text = GuiManager.StringTable.Get("Huff_Name");
            lNewAddress.Text = GuiManager.StringTable.Get("Huff_NewAddress");
        }

        /// <param name="oldLocationNames">Old location names from current layer where the new locations should be added to</param>
        /// <param name="closingLocations">Index of old locations that will be closed</param>
        internal void Initialize(Location[] locations, string[] oldLocationNames, int[] closingLocations, IAddressLocator al, bool individualAttraction)
        {
            // Clears any earlier content, then adds the given locations unchecked; duplicates are
            // dropped by AddLocationToList.
            _oldLocationNames = oldLocationNames;
            _closingLocations = closingLocations;

            chkNewLocations.Items.Clear();

            _locations = new List<Location>();
            for (int i = 0; i < locations.Length; i++)
            {
                this.AddLocationToList(locations[i]);
            }

            _locator = al;
            ResetTextBoxes();

            // Always reset to 100; when individualAttraction is false the box is disabled, so this
            // value is what CheckAddress reads.
            nudAttraction.Value = (int)DEFAULT_ATTRACTION;

            if (individualAttraction == true)
            {
                nudAttraction.Enabled = true;
            }
            else
            {
                nudAttraction.Enabled = false;
            }

            // Every item starts unchecked, so this sets select-all to Unchecked, including for an
            // empty list.
            updateSelectAllCheckBox();
        }

        private void AddLocationToList(Location location)
        {
            // Contains uses Location's equality, so a location already listed is neither stored
            // twice nor shown twice, which keeps both collections aligned.
            if (this._locations.Contains(location))
            {
                return;
            }
            _locations.Add(location);

            // CheckedItemList
            chkNewLocations.Items.Add(new NewLocationsCheckedListItem(location), false);
        }

        // CheckedItemList
        internal class NewLocationsCheckedListItem
        {
            Location location;

            public NewLocationsCheckedListItem(Location loc)
            {
                this.location = loc;
            }

            public Location Location
            {
                get { return this.location; }
            }

            public override string ToString()
            {
                // The text shown in the list, for example "Name, Postcode City, Street, Attraction
                // 100", with a "relocated from" note added only when RelocationName is set.
                string newLoc = location.Name + ", " + location.Postcode + " " + location.City + ", " + location.Street + ", " + GuiManager.StringTable.Get("Huff_Attraction") + " " + location.Attraction;

                if (!string.IsNullOrEmpty(location.RelocationName))
                    newLoc += ", " + GuiManager.StringTable.Get("Huff_RelocatedFrom", location.RelocationName);

                return newLoc;
            }

        }

        /// <summary>
        /// ItemCheck fires before the item's state changes, so CheckedItems still has the old
        /// count. Hence the +1 and the ==1. Example: with 3 items and 2 checked, checking the third
        /// gives 2+1==3, so Checked. Unchecking the only checked item gives Unchecked.
        /// </summary>
        private void chkNewLocations_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (this._itemCheckHandlerEnabled == true)
            {
                if (e.NewValue == CheckState.Checked)
                {
                    if (this.chkNewLocations.CheckedItems.Count + 1 == this.chkNewLocations.Items.Count)
                        this.chkSelectAll.CheckState = CheckState.Checked;
                    else
                        this.chkSelectAll.CheckState = CheckState.Indeterminate;
                }

                if (e.NewValue == CheckState.Unchecked)
                {
                    if (this.chkNewLocations.CheckedItems.Count == 1)
                        this.chkSelectAll.CheckState = CheckState.Unchecked;
                    else
                        this.chkSelectAll.CheckState = CheckState.Indeterminate;
                }
            }

        }


        private void btnOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        internal Location[] GetNewLocations()
        {
            return _locations.ToArray();
        }
        private void bRemoveLocations_Click(object sender, EventArgs e)
        {
            // The removed locations are read from CheckedItems before Items.Clear, which would
            // empty it.
            foreach (NewLocationsCheckedListItem item in chkNewLocations.CheckedItems)
            {
                this._locations.Remove(item.Location);
            }

            this.chkNewLocations.Items.Clear();
            // Every rebuilt item is unchecked, so select-all is set to Unchecked directly.
            this.chkSelectAll.CheckState = CheckState.Unchecked;

            this._itemCheckHandlerEnabled = false;

            for (int i = 0; i < _locations.Count; i++)
            {
                chkNewLocations.Items.Add(new NewLocationsCheckedListItem(_locations[i]), false);
            }

            this._itemCheckHandlerEnabled = true;
        }

        /// <summary>
        /// Update the select all button to the state of the location list
        /// </summary>
        private void updateSelectAllCheckBox()
        {
            // The first test wins on an empty list (0 checked of 0 items), giving Unchecked rather
            // than Checked.
            if (chkNewLocations.CheckedItems.Count == 0)
                this.chkSelectAll.CheckState = CheckState.Unchecked;
            else if (chkNewLocations.CheckedItems.Count == chkNewLocations.Items.Count)
                this.chkSelectAll.CheckState = CheckState.Checked;
            else
                this.chkSelectAll.CheckState = CheckState.Indeterminate;
        }

        /// <summary>
        /// Applies the select-all state to every item. Indeterminate is set only by the item
        /// handler, so that case returns without touching the items.
        /// </summary>
        private void chkSelectAll_CheckedChanged(object sender, EventArgs e)
        {
            bool TickCheckBoxes = false;

            // Checkbox has been checked or unchecked
            if (this.chkSelectAll.CheckState == CheckState.Checked)
                TickCheckBoxes = true;
            else if (chkSelectAll.CheckState == CheckState.Unchecked)
                TickCheckBoxes = false;
            else
                // If Checkbox is in indeterminate state, do not go any further
                return;

            // Keeps chkNewLocations_ItemCheck from changing chkSelectAll while this loop is
            // running.
            this._itemCheckHandlerEnabled = false;

            for (int i = 0; i < chkNewLocations.Items.Count; i++)
                chkNewLocations.SetItemChecked(i, TickCheckBoxes);


            this._itemCheckHandlerEnabled = true;

        }

        private void bAdd_Click(object sender, EventArgs e)
        {
            Location loc = CheckAddress();
            // CheckAddress returns a new Location, whose Position is empty, on any failure, so
            // this test catches every rejected entry. The attraction value is kept for the next
            // entry.
            if (loc.Position.IsEmpty)
                return;
            this.AddLocationToList(loc);
            ResetTextBoxes();

        }


        private void bRelocate_Click(object sender, EventArgs e)
        {
            // The address is validated and geocoded before the dialog opens, so a bad address
            // never reaches the relocation choice.
            Location location = CheckAddress();
            if (location.Position.IsEmpty)
                return;

            Gui.Wizards.HuffWizard.frmRelocations dlgReloc = new Gui.Wizards.HuffWizard.frmRelocations();
            List<int> oldLocationIndices = new List<int>();
            // Old locations already used as relocation sources, together with the closing ones,
            // are passed to the relocation dialog.
            foreach (Location loc in _locations)
                if (loc.RelocationIndex > -1)
                    oldLocationIndices.Add(loc.RelocationIndex);
            foreach (int index in _closingLocations)
                oldLocationIndices.Add(index);
            dlgReloc.Initialize(oldLocationIndices.ToArray(), _oldLocationNames);
            string name = string.Empty;
            if (dlgReloc.ShowDialog(this) == DialogResult.OK)
            {
                // The first GetLocation call only checks for a selection (> -1) and fills a
                // throwaway name. The second writes the index and name into the location.
                if (dlgReloc.GetLocation(ref name) > -1)
                {
                    location.RelocationIndex = dlgReloc.GetLocation(ref location.RelocationName);
                    this.AddLocationToList(location);
                    this.ResetTextBoxes();
                }
            }
            dlgReloc.Close();
            dlgReloc.Dispose();
        }

        /// <summary>
        /// Checks run in this order: zero attraction, empty name, a name equal to an old name or a
        /// listed new name (case-sensitive Equals), then geocoding. Each failure shows a hint and
        /// returns a new Location with an empty Position.
        /// </summary>
        private Location CheckAddress()
        {
            // Grundlage für Wizard-/Texteinträge aufbauen

            Location location = new Location();

            location.Street = this.tbStreet.Text;
            location.Postcode = this.tbPostcode.Text;
            location.City = this.tbCity.Text;
            location.Attraction = (double)this.nudAttraction.Value;
            location.RelocationIndex = -1;
            location.RelocationName = string.Empty;

            // Wenn Attraktivität = 0, dann Abbruch mit Hinweisfenster
            if (location.Attraction == 0)
            {
                GuiMessages.ShowHint(GuiManager.StringTable.Get("Huff_NoAttraction"));
                return new Location();
            }

            location.Name = this.tbName.Text;
            if (string.IsNullOrEmpty(location.Name))
            {
                GuiMessages.ShowHint(GuiManager.StringTable.Get("Huff_NoLocationName"));
                return new Location();
            }



            // Wenn Name bereits vergeben, dann Abbruch mit Hinweisfenster
            foreach (string name in _oldLocationNames)
            {
                if (name.Equals(location.Name))
                {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("Huff_SourceLayerIDColumnNotProperlySet"));
                    return new Location();
                }
            }
            foreach (Location loc in this._locations)
            {
                if (loc.Name.Equals(location.Name))
                {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("Huff_SourceLayerIDColumnNotProperlySet"));
                    return new Location();
                }
            }



            // Point(0,0) equals Point.Empty, so Position stays empty unless geocoding is accepted.
            // The check below therefore catches both a skipped and a rejected geocode.
            location.Position = new System.Drawing.Point(0, 0);
            if (!string.IsNullOrEmpty(location.Street) && !string.IsNullOrEmpty(location.City) && !string.IsNullOrEmpty(location.Postcode))
            {
                GeocodeResult result = _locator.InternalGeocoder.Geocode(location.Postcode, location.City, location.Street);
                // A match is accepted only at city quality 50 or more and street quality 65 or
                // more; for example, city 80 with street 60 is rejected. An accepted match
                // replaces the typed fields with the geocoder's values.
                if (result.CityQuality >= 50 && result.StreetQuality >= 65)
                {
                    location.City = result.City;
                    location.Postcode = result.Postcode;
                    location.Street = result.Street;
                    location.Position = result.GeoPosition;
                }
            }

            if (location.Position.IsEmpty)
            {
                GuiMessages.ShowHint(GuiManager.StringTable.Get("Huff_AddressNotFound"));
                return new Location();
            }
            return location;
        }

        private void ResetTextBoxes()
        {
            this.tbName.Text = string.Empty;
            // The address boxes get prompt strings rather than being cleared, so they count as
            // filled in CheckAddress unless the user empties them.
            this.tbCity.Text = GuiManager.StringTable.Get("Huff_City");
            this.tbPostcode.Text = GuiManager.StringTable.Get("Huff_Postcode");
            this.tbStreet.Text = GuiManager.StringTable.Get("Huff_Street");
        }


    }

}
