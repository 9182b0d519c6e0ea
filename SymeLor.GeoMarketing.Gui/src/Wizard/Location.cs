/*
 * A location's address, map position, attraction and name, plus a relocation index and name.
 */
using System.Drawing; 
 
namespace SymeLor.GeoMarketing.Gui.Wizard 
{ 
    internal struct Location 
    { 
        public string Street; 
        public string Postcode; 
        public string City; 
        /// <summary>
        /// System.Drawing.Point holds integer coordinates only.
        /// </summary>
        public Point Position; 
 
        public double Attraction; 
        public string Name; 
 
        public int RelocationIndex; 
        public string RelocationName; 
    } 
} 
