/*
 * Saves category-to-attribute assignments (a brush, pen or symbol per category value) to an XML
 * file picked in a save dialog, and loads them back from a file picked in an open dialog. The v17
 * pair also writes and reads an OtherParams element with the mode, limit and attribute of the
 * other category, while the plain pair handles only Category elements. Loading turns each Category
 * into a string value and an attribute converted to the type the caller asks for. merge then lays
 * those attributes onto the caller's current categories by comparing values as text, so only
 * current values survive and loaded values without a match are dropped. Current values left
 * without a match are listed in a modal dialog. Read errors show a message and return null, while
 * write errors return false silently.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Gui.Properties;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
    /// <summary>
    /// Klasse um Kategorien in eine XML-Datei zu lesen/schreiben
    /// </summary>
    internal class CategoryFileManager
    {
        // ab v17 ist auch Pen eine Kategorie-Eigenschaft, andereb die Parameter von "OtherCategory" inklusive, daher eine eigene Datenklasse
        public class CategoryFileData
        {
            /// <summary>
            /// Values and attributes of the categories; after Load_v17 this is the merged list, or
            /// null when merge rejected the inputs.
            /// </summary>
            public CategoryList CategoryList;

            /// <summary>
            /// Parameters of the other category, written to OtherParams by save_v17; OtherAttribute
            /// is written only when it is an RgBrush, RgPen or RgSymbol.
            /// </summary>
            public Api.OtherCategoryMode OtherMode;
            public int OtherLimit;
            public object OtherAttribute;

            public CategoryFileData
            (
                CategoryList categoryList,
                Api.OtherCategoryMode otherMode,
                int otherLimit,
                object otherAttribute
            )
            {
                CategoryList = categoryList;
                OtherMode = otherMode;
                OtherLimit = otherLimit;
                OtherAttribute = otherAttribute;
            }
        }

        /// <summary>
        /// Klasse zur Datenhaltung
        /// </summary>
        public class CategoryList
        {
            private object[] _values; // object[], da alle Typen reinkommen (int, double, string, DateTime, usw.)
            private Object[] _attributes; // RgBrush, RgPen or RgSymbol

            /// <summary>
            /// Konstruktor
            /// </summary>
            /// <param name="values">int[], double[], string[] oder DateTime[]</param>
            /// <param name="attributes">RgSymbol[], RgPen[] oder RgBrush[]</param>
            public CategoryList(object[] values, Object[] attributes)
            {
                // Keeps the caller's arrays themselves, not copies, so writing through Attributes
                // changes the caller's array as well.
                _values = values;
                _attributes = attributes;
            }

            public object[] Values
            {
                get { return _values; }
                set { _values = value; }
            }

            public Object[] Attributes
            {
                get { return _attributes; }
                set { _attributes = value; }
            }

            /// <summary>
            /// gibt die Attribute als RgBrush[] zurueck (eine Kopie)
            /// </summary>
            /// <returns></returns>
            public RgBrush[] GetBrushes()
            {
                // Builds a new array of the same length and casts each element; a non-brush
                // element throws InvalidCastException. The Length access throws when no attributes
                // are set.
                RgBrush[] brushes = new RgBrush[_attributes.Length];
                for (int i = 0; i < _attributes.Length; ++i)
                    brushes[i] = (RgBrush) _attributes[i];

                return brushes;
            }

            /// <summary>
            /// gibt die Attribute als RgPen[] zurueck (eine Kopie)
            /// </summary>
            /// <returns></returns>
            public RgPen[] GetPens()
            {
                // Same pattern as GetBrushes; any element that is not an RgPen makes the cast
                // throw.
                RgPen[] pens = new RgPen[_attributes.Length];
                for (int i = 0; i < _attributes.Length; ++i)
                    pens[i] = (RgPen)_attributes[i];

                return pens;
            }

            /// <summary>
            /// gibt die Attribute als RgSymbol[] zurueck (eine Kopie)
            /// </summary>
            /// <returns></returns>
            public RgSymbol[] GetSymbols()
            {
                // Same pattern as GetBrushes; any element that is not an RgSymbol makes the cast
                // throw.
                RgSymbol[] symbols = new RgSymbol[_attributes.Length];
                for (int i = 0; i < _attributes.Length; ++i)
                    symbols[i] = (RgSymbol)_attributes[i];

                return symbols;
            }
        }

        // der Bitmask-Parameter, d.h. _global.FlagColor,symbol, usw. wird hier nicht gespeichert, da es hier keinen Sinn hat,
        // ein Symbol parametrieren zu wollen, aber die Attributklasse RgSymbol() selber laedt/schreibt natuerlich diese Param. auch
        public enum CategoryAttributeType
        {
            /// <summary>
            /// Member names are written as the AttributeType attribute and read back with
            /// Enum.Parse by name, so renaming a member makes existing files unreadable.
            /// </summary>
            Brush,
            Pen,
            Symbol,
        }
        // knapper waere es natuerlich, wenn man hier nur die Symbol-Typen reinschreibt am Ende der Enum, aber ich verlasse mich darauf, dass es diese Reihenfolge auch weiterhin gibt

        private static bool _showStatusAfterMerge = true;

        #region emitters

        /// <summary>
        /// Datei schreiben
        /// </summary>
        /// <returns>true or false.</returns>
        public static bool Save_v17(CategoryFileData categoryFileData)
        {
            // False means incomplete data, a cancelled dialog or a failed write; only the write
            // failure happens after a file was chosen.
            return save_v17(categoryFileData);
        }

        /// <summary>
        ///  Datei laden
        /// </summary>
        /// <remarks>Params: AttributeType, Non-F3-Daten.</remarks>
        /// <returns>Daten.</returns>
        public static CategoryFileData Load_v17(CategoryList currentCategories, CategoryAttributeType attributeType)
        {
            // Null here means the user cancelled, or load_v17 has already shown its error message.
            CategoryFileData loaded = load_v17(attributeType);
            if (loaded == null)
                return null;
            // The loaded list only supplies attributes; values and order come from
            // currentCategories. If merge rejects the inputs, CategoryList becomes null while
            // mode, limit and other attribute are still returned.
            CategoryList merged = merge(loaded.CategoryList, currentCategories);
            loaded.CategoryList = merged;
            return loaded;
        }

        /// <summary>
        /// Datei schreiben
        /// </summary>
        /// <returns>true or false.</returns>
        public static bool Save(CategoryList categoryList)
        {
            // Returns false on incomplete data, a cancelled dialog or a write error, with no
            // message in any case.
            return save(categoryList);
        }


        /// <summary>
        ///  Datei laden
        /// </summary>
        /// <remarks>Params: AttributeType, Non-F3-Daten.</remarks>
        /// <returns>Daten.</returns>
        public static CategoryList Load(CategoryList currentCategories, CategoryAttributeType attributeType)
        {
            // load returns null on cancel or read error and merge turns a null input into null, so
            // the caller sees the same null for cancel, read error and mismatched lengths.
            return merge(load(attributeType), currentCategories);
        }

        #endregion

        #region privates

        /// <summary>
        /// merge loaded data with current data (in case of loaded are half and current is full, or the attribute types must be converted, etc.)
        /// </summary>
        /// <param name="loadedCategories"></param>
        /// <param name="currentCategories"></param>
        /// <returns></returns>
        private static CategoryList merge(CategoryList loadedCategories, CategoryList currentCategories)
        {
            // Any missing list or array, or a length mismatch between values and attributes in
            // either list, returns null before the status dialog could appear.
            if (loadedCategories == null || currentCategories == null
                || loadedCategories.Values == null || loadedCategories.Attributes == null
                || currentCategories.Values == null || currentCategories.Attributes == null
                || loadedCategories.Values.Length != loadedCategories.Attributes.Length
                || currentCategories.Values.Length != currentCategories.Attributes.Length)
                return null;

            // Collects the current values for which the file had no entry; they are shown to the
            // user at the end.
            List<object> categoriesNotFound = new List<object>();
            bool found = false;

            // merged wraps the same arrays as currentCategories, so the assignments below replace
            // entries in the caller's Attributes array too, and unmatched entries keep their
            // current attribute.
            CategoryList merged = new CategoryList(currentCategories.Values, currentCategories.Attributes);

            for (int i = 0; i < currentCategories.Values.Length; i++)
            {
                found = false;
                for (int j = 0; j < loadedCategories.Values.Length; j++)
                {
                    // Compared as text because loaded values are always strings: a current int 5
                    // matches a loaded "5". Example: current A, B, C and loaded B, X give B the
                    // loaded attribute, A and C keep theirs and are reported, X is ignored. With
                    // duplicate loaded values the first one wins.
                    if (currentCategories.Values[i].ToString() == loadedCategories.Values[j].ToString())
                    {
                        // these are already in correct format in this moment, it's safe to write
                        merged.Attributes[i] = loadedCategories.Attributes[j];
                        found = true;
                        break;
                    }
                }
                if (!found && _showStatusAfterMerge)
                {
                    categoriesNotFound.Add(currentCategories.Values[i]);
                }
            }

            // ShowDialog blocks until the user closes the list, and a form shown modally is not
            // disposed on close, hence the explicit Dispose.
            if (_showStatusAfterMerge &&  categoriesNotFound.Count > 0)
            {
                frmStatusAfterLoadCategories frm = new frmStatusAfterLoadCategories();
                frm.Init(categoriesNotFound);
                frm.ShowDialog(GuiManager.Instance.MainForm);
                frm.Dispose();
            }

            
            return merged;
        }

        private static CategoryList load(CategoryAttributeType requestedAttributeType)
        {
            // Set anew from each Category's own AttributeType, so one file may mix brushes, pens
            // and symbols; all are converted to requestedAttributeType.
            CategoryAttributeType attributeType = CategoryAttributeType.Brush;

            List<string> valuesString = new List<string>();
            List<object> attributes = new List<object>();
            // Null means the user cancelled; nothing is read and no message is shown.
            string xmlFilename = getFilenameForLoad();

            if (xmlFilename == null)
                return null;
            XmlReader xmlReader = null;
            xmlReader = XmlReader.Create(xmlFilename);
            try
            {
                while (xmlReader.Read())
                {
                    // Only non-empty Category start elements are read; the root and any other
                    // element are passed over, and an empty Category has no attribute content to
                    // read.
                    if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.Equals("Category")
                        && !xmlReader.IsEmptyElement && xmlReader.IsStartElement())
                    {
                        // Enum.Parse throws on a missing or unknown AttributeType, which ends in
                        // the catch like any other read error.
                        attributeType = (CategoryAttributeType)Enum.Parse(typeof(CategoryAttributeType), xmlReader.GetAttribute("AttributeType"));
                        valuesString.Add(xmlReader.GetAttribute("Value"));
                        // symbol/brush/pen is still not read, because it has reader inside its funcs
                        object attribute = readNextAttribute(xmlReader, attributeType, requestedAttributeType);
                        // A null attribute aborts the whole load, so values and attributes never
                        // get out of step by index.
                        if (attribute != null)
                            attributes.Add(attribute);
                        else
                            throw new Exception("Read error");
                    }
                }

                object[] categoryValues = valuesString.ToArray();


                // Values come back as strings whatever type they had when saved; merge matches
                // them to the current values by text.
                return new CategoryList(categoryValues, attributes.ToArray());
            }
            catch
            {
                // Every failure, including exceptions from the attribute readers and Enum.Parse,
                // shows one message naming the file and returns null.
                GuiMessages.ShowError(GuiManager.StringTable.Get("CategoryLoader_ErrorReadingFile", xmlFilename));
                return null;
            }
            finally
            {
                // Runs on success and on failure, so the file is released either way.
                if (xmlReader != null)
				    xmlReader.Close();
            }
        }

        private static bool save(CategoryList categoryList)
        {
            // Returns false before any dialog opens when the list is incomplete or its two arrays
            // differ in length.
            if (categoryList == null || categoryList.Values == null || categoryList.Attributes == null
                || categoryList.Values.Length != categoryList.Attributes.Length)
                return false;

            string xmlFilename = getFilenameForSave();

            if (xmlFilename == null)
                return false;


            XmlWriter xmlWriter = null;
            XmlWriterSettings settings = new XmlWriterSettings();
            // Indented UTF-8 output; WriteStartDocument(true) marks the document as standalone.
            settings.Indent = true;
            settings.Encoding = Encoding.UTF8;
            try
            {
                xmlWriter = XmlWriter.Create(xmlFilename, settings);
                xmlWriter.WriteStartDocument(true);
                xmlWriter.WriteStartElement("RegioGraphCategories"); // Root-Element

                for (int i = 0; i < categoryList.Values.Length; i++)
                {
                    xmlWriter.WriteStartElement("Category");
                    // The version attribute is written but neither loader reads it.
                    xmlWriter.WriteAttributeString("version", "1.0");
                    xmlWriter.WriteAttributeString("Value", categoryList.Values[i].ToString());

                    // type guessing for attcheck
                    if (categoryList.Attributes is RgBrush[])
                    {
                        // The branch follows the runtime type of the whole array, not of each
                        // element: an RgBrush[] passed as Object[] takes this branch, while a
                        // plain object[] matches none, so its Category gets only version and Value
                        // and is skipped on load as empty.
                        xmlWriter.WriteAttributeString("AttributeType", CategoryAttributeType.Brush.ToString());
                        // WriteToXml writes the brush inside the open Category element; false is
                        // turned into an exception so the catch returns false.
                        bool res = ((RgBrush)categoryList.Attributes[i]).WriteToXml(xmlWriter);

                        if (!res)
                            throw new Exception("Write error");
                    }
                    else if (categoryList.Attributes is RgSymbol[])
                    {
                        xmlWriter.WriteAttributeString("AttributeType", CategoryAttributeType.Symbol.ToString());
                        bool res = ((RgSymbol)categoryList.Attributes[i]).WriteToXml(xmlWriter);

                        if (!res)
                            throw new Exception("Write error");
                    }
                    else if (categoryList.Attributes is RgPen[])
                    {
                        xmlWriter.WriteAttributeString("AttributeType", CategoryAttributeType.Pen.ToString());
                        bool res = ((RgPen)categoryList.Attributes[i]).WriteToXml(xmlWriter);

                        if (!res)
                            throw new Exception("Write error");
                    }

                    // Closes Category; must follow the attribute output so the attribute's XML
                    // stays inside it for readNextAttribute.
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();

                return true;

            }
            catch
            {
                // Returns false without a message; a file already created by XmlWriter.Create is
                // left on disk.
                return false;
            }
            finally
            {
                if (xmlWriter != null)
                    xmlWriter.Close();
            }
        }

        private static CategoryFileData load_v17(CategoryAttributeType requestedAttributeType)
        {
            CategoryAttributeType attributeType = CategoryAttributeType.Brush;

            List<string> valuesString = new List<string>();
            List<object> attributes = new List<object>();
            // Defaults when the file has no non-empty OtherParams, as with files written by save:
            // mode 0, limit 0, no attribute.
            OtherCategoryMode otherMode = 0;
            int otherLimit = 0;
            object otherAttribute = null;

            string xmlFilename = getFilenameForLoad();

            if (xmlFilename == null)
                return null;
            XmlReader xmlReader = null;
            xmlReader = XmlReader.Create(xmlFilename);
            try
            {
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        // Category handling matches load: values as strings, attributes converted
                        // to the requested type, a null attribute aborts.
                        if (xmlReader.Name.Equals("Category") && !xmlReader.IsEmptyElement && xmlReader.IsStartElement())
                        {
                            attributeType = (CategoryAttributeType)Enum.Parse(typeof(CategoryAttributeType), xmlReader.GetAttribute("AttributeType"));
                            valuesString.Add(xmlReader.GetAttribute("Value"));
                            // symbol/brush/pen is still not read, because it has reader inside its funcs
                            object attribute = readNextAttribute(xmlReader, attributeType, requestedAttributeType);
                            if (attribute != null)
                                attributes.Add(attribute);
                            else
                                throw new Exception("Read error");
                        }
                        else if (xmlReader.Name.Equals("OtherParams") && !xmlReader.IsEmptyElement && xmlReader.IsStartElement())
                        {
                            // Mode is parsed by name and Limit with int.Parse; a missing or
                            // malformed value throws and the whole load fails with the error
                            // message. With several OtherParams elements the last one wins.
                            otherMode = (OtherCategoryMode)Enum.Parse(typeof(OtherCategoryMode), xmlReader.GetAttribute("Mode"));
                            otherLimit = int.Parse(xmlReader.GetAttribute("Limit"));
                            CategoryAttributeType otherAttType = (CategoryAttributeType)Enum.Parse(typeof(CategoryAttributeType), xmlReader.GetAttribute("AttributeType"));
                            // The other attribute is converted to the same requested type as the
                            // category attributes, so both always share one type.
                            otherAttribute = readNextAttribute(xmlReader, otherAttType, requestedAttributeType);
                            if (otherAttribute == null)
                                throw new Exception("Read error");
                        }
                    }
                }

                object[] categoryValues = valuesString.ToArray();


                // Built from the collected lists even when no OtherParams was found, using the
                // defaults set above.
                return new CategoryFileData(new CategoryList(categoryValues, attributes.ToArray()), otherMode, otherLimit, otherAttribute);
            }
            catch
            {
                GuiMessages.ShowError(GuiManager.StringTable.Get("CategoryLoader_ErrorReadingFile", xmlFilename));
                return null;
            }
            finally
            {
                if (xmlReader != null)
                    xmlReader.Close();
            }
        }

        private static bool save_v17(CategoryFileData categoryFileData)
        {
            // Same precondition as save, plus a non-null CategoryFileData; nothing is asked or
            // written when it fails.
            if (categoryFileData == null || categoryFileData.CategoryList == null || categoryFileData.CategoryList.Values == null
                || categoryFileData.CategoryList.Attributes == null
                || categoryFileData.CategoryList.Values.Length != categoryFileData.CategoryList.Attributes.Length)
                return false;

            string xmlFilename = getFilenameForSave();

            if (xmlFilename == null)
                return false;


            XmlWriter xmlWriter = null;
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = Encoding.UTF8;
            try
            {
                xmlWriter = XmlWriter.Create(xmlFilename, settings);
                xmlWriter.WriteStartDocument(true);
                xmlWriter.WriteStartElement("RegioGraphCategories"); // Root-Element

                CategoryList categoryList = categoryFileData.CategoryList;
                for (int i = 0; i < categoryList.Values.Length; i++)
                {
                    xmlWriter.WriteStartElement("Category");
                    xmlWriter.WriteAttributeString("version", "1.0");
                    xmlWriter.WriteAttributeString("Value", categoryList.Values[i].ToString());

                    // type guessing for attcheck
                    if (categoryList.Attributes is RgBrush[])
                    {
                        xmlWriter.WriteAttributeString("AttributeType", CategoryAttributeType.Brush.ToString());
                        bool res = ((RgBrush)categoryList.Attributes[i]).WriteToXml(xmlWriter);

                        if (!res)
                            throw new Exception("Write error");
                    }
                    else if (categoryList.Attributes is RgSymbol[])
                    {
                        xmlWriter.WriteAttributeString("AttributeType", CategoryAttributeType.Symbol.ToString());
                        bool res = ((RgSymbol)categoryList.Attributes[i]).WriteToXml(xmlWriter);

                        if (!res)
                            throw new Exception("Write error");
                    }
                    else if (categoryList.Attributes is RgPen[])
                    {
                        xmlWriter.WriteAttributeString("AttributeType", CategoryAttributeType.Pen.ToString());
                        bool res = ((RgPen)categoryList.Attributes[i]).WriteToXml(xmlWriter);

                        if (!res)
                            throw new Exception("Write error");
                    }

                    xmlWriter.WriteEndElement();
                }

                // OtherParams is always written after all Category elements, even when there is no
                // other attribute.
                xmlWriter.WriteStartElement("OtherParams");
                xmlWriter.WriteAttributeString("version", "1.0");
                xmlWriter.WriteAttributeString("Mode", categoryFileData.OtherMode.ToString());
                xmlWriter.WriteAttributeString("Limit", categoryFileData.OtherLimit.ToString());
                // With no other attribute nothing goes inside the element, so it closes as an
                // empty element, which load_v17 skips; mode and limit then read back as 0.
                if (categoryFileData.OtherAttribute != null)
                {
                    // Checked per object here, unlike the category loop; an object of another type
                    // writes neither AttributeType nor content.
                    if (categoryFileData.OtherAttribute is RgBrush)
                    {
                        xmlWriter.WriteAttributeString("AttributeType", CategoryAttributeType.Brush.ToString());
                        if (!((RgBrush)categoryFileData.OtherAttribute).WriteToXml(xmlWriter))
                            throw new Exception("Write error");
                    }
                    else if (categoryFileData.OtherAttribute is RgPen)
                    {
                        xmlWriter.WriteAttributeString("AttributeType", CategoryAttributeType.Pen.ToString());
                        if (!((RgPen)categoryFileData.OtherAttribute).WriteToXml(xmlWriter))
                            throw new Exception("Write error");
                    }
                    else if (categoryFileData.OtherAttribute is RgSymbol)
                    {
                        xmlWriter.WriteAttributeString("AttributeType", CategoryAttributeType.Symbol.ToString());
                        if (!((RgSymbol)categoryFileData.OtherAttribute).WriteToXml(xmlWriter))
                            throw new Exception("Write error");
                    }
                }
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();

                return true;

            }
            catch
            {
                return false;
            }
            finally
            {
                if (xmlWriter != null)
                    xmlWriter.Close();
            }
        }

        /// <summary>
        /// Reads one attribute of the stored type from the reader's current position and converts
        /// it to the requested type; conversions keep only the colour. Example: a stored pen asked
        /// for as brush becomes new RgBrush(pen.Color).
        /// </summary>
        private static object readNextAttribute(XmlReader reader, CategoryAttributeType expectedAttributeType, CategoryAttributeType requestedAttributeType)
        {
                if (expectedAttributeType == CategoryAttributeType.Brush)
                {
                RgBrush newBrush;
                newBrush = RgBrush.CreateFromXml(reader);
                    if (newBrush != null)
                    {
                        switch (requestedAttributeType)
                        {
                            case CategoryAttributeType.Brush:
                                return newBrush;
                            case CategoryAttributeType.Pen:
                                // Brush to pen keeps only ForeColor; any other brush settings are
                                // dropped.
                                return new RgPen(newBrush.ForeColor);
                            case CategoryAttributeType.Symbol:
                                // A brush becomes a symbol with its ForeColor and a size
                                // factor of 2, while the pen-to-symbol case passes only the
                                // colour.
                                return new RgSymbol(newBrush.ForeColor) { Size = 2f };
                        }
                    }
                }
                else if (expectedAttributeType == CategoryAttributeType.Symbol)
                {
                    RgSymbol newSymbol;
                    newSymbol = RgSymbol.CreateFromXml(reader);
                    if (newSymbol != null)
                    {
                        switch (requestedAttributeType)
                        {
                            case CategoryAttributeType.Brush:
                                // A symbol turned into brush or pen keeps only its Color.
                                return new RgBrush(newSymbol.Color);
                            case CategoryAttributeType.Pen:
                                return new RgPen(newSymbol.Color);
                            case CategoryAttributeType.Symbol:
                                return newSymbol;
                        }
                    }
                }
                else if (expectedAttributeType == CategoryAttributeType.Pen)
                {
                RgPen newPen = RgPen.CreateFromXml(reader);
                    if (newPen != null)
                    {
                        switch (requestedAttributeType)
                        {
                            case CategoryAttributeType.Brush:
                                return new RgBrush(newPen.Color);
                            case CategoryAttributeType.Pen:
                                return newPen;
                            case CategoryAttributeType.Symbol:
                                // No size is set here, unlike the brush-to-symbol case.
                                return new RgSymbol(newPen.Color);
                        }
                    }
                }
                // Reached when the attribute reader returns null; callers treat null as a read
                // error and abort.
                return null;
        }

        private static string getFilenameForSave()
        {
            // Modal over the main form; returns the chosen path on OK and null otherwise,
            // disposing the dialog in both cases.
            SaveFileDialog dlgFileSave = new SaveFileDialog();
            dlgFileSave.Filter = GuiStrings.DlgSaveCategoriesFilter;
            dlgFileSave.Title = GuiStrings.DlgSaveCategoriesTitle;
            dlgFileSave.DefaultExt = GuiStrings.DlgSaveCategoriesExtension;
            if (dlgFileSave.ShowDialog(GuiManager.Instance.MainForm) == DialogResult.OK)
            {
                string retval = dlgFileSave.FileName;
                dlgFileSave.Dispose();
                return retval;
            }
            dlgFileSave.Dispose();
            return null;
        }

        private static string getFilenameForLoad()
        {
            // Uses the same filter and default extension as the save dialog, so it lists the files
            // that dialog produces; null means cancelled.
            OpenFileDialog dlgFileSave = new OpenFileDialog();
            dlgFileSave.Filter = GuiStrings.DlgSaveCategoriesFilter;
            dlgFileSave.Title = GuiStrings.DlgLoadCategoriesTitle;
            dlgFileSave.DefaultExt = GuiStrings.DlgSaveCategoriesExtension;
            if (dlgFileSave.ShowDialog(GuiManager.Instance.MainForm) == DialogResult.OK)
            {
                string retval = dlgFileSave.FileName;
                dlgFileSave.Dispose();
                return retval;
            }
            dlgFileSave.Dispose();
            return null;
        }
        #endregion
    }
}
