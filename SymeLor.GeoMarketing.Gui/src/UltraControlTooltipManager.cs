#region Using Directives

using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Shared;
using Infragistics.Win;
using Infragistics.Win.UltraWinEditors;
using Infragistics.Win.UltraWinGrid;

#endregion

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    ///     Manager fuer die Infragistics-Controls-Tooltips
    /// </summary>
    public class UltraControlTooltipManager
    {
        #region Private variables
        #region Methods

        /// <summary>
        ///     Methode fuer Behandlung des MouseEnterElementEvents
        /// </summary>
        /// <param name="sender">Quelle des Events</param>
        /// <param name="e">Event Daten</param>
        private void Handle_Control_MouseEnterElement(object sender, UIElementEventArgs e)
        {
            UIElement element = e.Element;

            // Rows under the mouse are highlighted with the system selection colors; elements
            // outside a grid row return null and skip this step.
            object contextObject = element.GetContext(typeof (UltraGridRow));

            if (contextObject != null && contextObject is UltraGridRow)
            {
                UltraGridRow row = (UltraGridRow) element.GetContext(typeof (UltraGridRow));

                if (row != null)
                {
                    row.Appearance.BackColor = SystemColors.Highlight;
                    row.Appearance.ForeColor = SystemColors.HighlightText;
                }
            }

            if (element is EditorButtonUIElement)
            {
                // Tooltip fuer Buttons herausfinden und anzeigen
                string toolTipText = getTooltip(element.Control,
                                                ((EditorButtonUIElement) element).Button.Key);

                // A tooltip is shown only if one was registered for this control and button key;
                // otherwise nothing is displayed.
                if (toolTipText != null)
                {
                    // A new tooltip object replaces the field on every enter, so the leave handler
                    // has to dispose it to avoid leaking instances.
                    _ultraControlButtonTooltip = new Infragistics.Win.ToolTip(element.Control);
                    _ultraControlButtonTooltip.ToolTipText = toolTipText;
                    _ultraControlButtonTooltip.Show();
                }
            }
        }


        /// <summary>
        ///     Behandelung des MouseLeaveElement Events
        /// </summary>
        /// <param name="sender">Quelle des Events</param>
        /// <param name="e">Daten des Events</param>
        private void Handle_Control_MouseLeaveElement(object sender, UIElementEventArgs e)
        {
            UIElement element = e.Element;

            object contextObject = element.GetContext(typeof (UltraGridRow));

            if (contextObject != null && contextObject is UltraGridRow)
            {
                UltraGridRow row = (UltraGridRow) element.GetContext(typeof (UltraGridRow));

                if (row != null)
                {
                    // The row is reset to the default window colors rather than to its previous
                    // appearance, so any custom row colors are lost after a hover.
                    row.Appearance.BackColor = SystemColors.Window;
                    row.Appearance.ForeColor = SystemColors.WindowText;
                }
            }

            // Disposing on leave of the button element hides the tooltip; leaving any other
            // element keeps it visible.
            if (element is EditorButtonUIElement && _ultraControlButtonTooltip != null)
            {
                _ultraControlButtonTooltip.Dispose();
                _ultraControlButtonTooltip = null;
            }
        }


        /// <summary>
        ///     Hilfsmethode, um den Tooltip zu dem jeweiligen Control und Button herauszufinden.
        /// </summary>
        /// <param name="control">Control Im AllowChange Event zur Verfügung</param>
        /// <param name="buttonKey">ButtonKey im AllowChange Event zur Verfügung</param>
        /// <returns>Tooltip-Text</returns>
        private string getTooltip(Control control, string buttonKey)
        {
            // The first matching control and button key wins; with duplicate registrations, later
            // entries are never used.
            foreach (ControlListEntry entry in _controls)
            {
                // Control equality uses Equals, which for controls is reference identity unless
                // overridden.
                if (entry.Control.Equals(control))
                {
                    foreach (Tooltip toolTip in entry.Tooltips)
                    {
                        if (toolTip.ButtonKey.Equals(buttonKey))
                        {
                            return toolTip.Text;
                        }
                    }
                }
            }

            // Null means "no tooltip", which the caller uses to skip showing one.
            return null;
        }

        #endregion
        #endregion

        #region Private Fields

        /// <summary>
        /// Registered controls with their button tooltips; getTooltip searches it linearly.
        /// </summary>
        private Collection<ControlListEntry> _controls = new Collection<ControlListEntry>();

        /// <summary>
        ///     Referenz auf den Tooltip für den Button.
        /// </summary>
        private Infragistics.Win.ToolTip _ultraControlButtonTooltip;

        #endregion

        #region Data structures
        /// <summary>
        ///     Struktur fuer den Tootip Eintrag innerhalb eines Custom Controls
        /// </summary>
        public struct Tooltip
        {
            #region Fields

#pragma warning disable 1591
            public string ButtonKey;
            public string Text;
#pragma warning restore 1591

            #endregion

            #region Constructors

            /// <summary>
            ///     Konstruktor
            /// </summary>
            /// <param name="buttonKey">Der Key des Buttons <see cref="String" /> - Parameter</param>
            /// <param name="toolTipText">Der Tooltip Text für den Button <see cref="String" /> - Parameter</param>
            public Tooltip(string buttonKey, string toolTipText)
            {
                ButtonKey = buttonKey;
                Text = toolTipText;
            }
            #endregion
        }

        /// <summary>
        ///     Ein Element in der ControlListe
        /// </summary>
        internal struct ControlListEntry
        {
            /// <summary>
            ///     Instanz eines Controls ( idealerweise ein UltraControl )
            /// </summary>
            public object Control;


            /// <summary>
            ///     Array der für dieses Control angemeldeten Tooltips
            /// </summary>
            public Tooltip[] Tooltips;

            /// <summary>
            ///     Konstruktor
            /// </summary>
            /// <param name="control">Controlinstanz</param>
            /// <param name="toolTips">Array von Tooltips</param>
            public ControlListEntry(object control, Tooltip[] toolTips)
            {
                // Control is typed as object, so any instance can be registered, but only one that
                // is the event's Control can ever match.
                Control = control;
                Tooltips = toolTips;
            }
        }
        #endregion
    }
}
