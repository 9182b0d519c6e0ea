/*
 * Holds one serializable set of selection options and turns it into display text and an equality
 * test. ToString puts "* " in front when Pinned, then shows ExtendedSelectionText in advanced mode
 * or else the conditions joined by ", ". Equals compares only the fields of the active mode: the
 * text in advanced mode, otherwise AllConditions and the conditions as an unordered collection.
 * LayerKey, Pinned, ShowInBrowserType and SelectObjects never take part in the comparison.
 */
using System;
using System.Text;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
	[Serializable]
	public class SelectionSettings
	{
        public ConditionWrapper[] Conditions;
        public string LayerKey;	
        public bool AllConditions;
        public bool ShowAdvanced;
        public ShowSelectionInBrowserType ShowInBrowserType;
        public bool SelectObjects;
        public string ExtendedSelectionText;
        public bool Pinned;

        public override string ToString()
        {
            StringBuilder ret = new StringBuilder();

            if ( Pinned )
                ret.Append("* ");

            if ( ShowAdvanced )
            {
                ret.Append(ExtendedSelectionText);
            }
            else
            {
                for (int i = 0; i < Conditions.Length; ++i)
                {
                    ret.Append(Conditions[i].ToString());
                    // The separator is skipped after the last condition, so a pinned selection
                    // with conditions A and B gives "* A, B".
                    if ( i < Conditions.Length - 1 )
                        ret.Append(", ");
                }
            }

            return ret.ToString();
        }

        public override bool Equals(object obj)
        {
            if ( obj is SelectionSettings )
            {
                SelectionSettings other = (SelectionSettings)obj;
                if (ShowAdvanced != other.ShowAdvanced)
                    return false;

                if ( ShowAdvanced )
                {
                    // If the two advanced texts differ, control falls through to the final return
                    // false.
                    if (ExtendedSelectionText.Equals(other.ExtendedSelectionText) )
                        return true;
                }
                else
                {
                    if (AllConditions != other.AllConditions)
                        return false;
                    
                    // Because only the lengths and containment both ways are checked, repeated
                    // entries match loosely: A, A, B counts as equal to A, B, B.
                    if (Conditions.Length != other.Conditions.Length)
                        return false;
                    
                    // Order is ignored: each condition in either array needs only an equal one
                    // somewhere in the other array.
                    foreach (ConditionWrapper condition in Conditions)
                    {
                        if ( ! ContainsCondition(other.Conditions, condition) )
                            return false;
                    }
                    foreach (ConditionWrapper condition in other.Conditions)
                    {
                        if ( ! ContainsCondition(Conditions, condition) )
                            return false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Linear search using each wrapper's own Equals, so comparing two arrays costs about
        /// length squared calls.
        /// </summary>
        private static bool ContainsCondition(ConditionWrapper[] conditions, ConditionWrapper condition)
        {
            foreach (ConditionWrapper wrapper in conditions)
            {
                if ( wrapper.Equals(condition) )
                    return true;
            }
            return false;
        }
	}
}
