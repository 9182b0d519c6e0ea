using System;
using System.Text;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// This class will be used in order to log messages in certain methods that throw NullReferenceExceptions
    /// </summary>
    internal class MethodLogger
    {
        /// <summary>
        /// This will hold the log text
        /// </summary>
        StringBuilder _stringBuilder = new StringBuilder();

        /// <summary>
        /// Constructor, start logging for the method
        /// </summary>
        /// <param name="methodName">method name</param>
        public MethodLogger(string methodName)
        {
            _stringBuilder.AppendLine("-----------------------------------");
            _stringBuilder.AppendLine("Method: " + methodName);
        }

        /// <summary>
        /// Log the paramater value
        /// </summary>
        /// <param name="paramName">parameter name</param>
        /// <param name="param">parameter</param>
        public void LogParam(string paramName, object param)
        {
            // Any exception thrown while building the entry, for example from an overridden
            // ToString, is swallowed and replaced by a fixed error line, so logging never
            // interrupts the method being diagnosed.
            try
            {
                if (param == null)
                {
                    _stringBuilder.AppendLine("Parameter " + paramName + " is null");
                }
                else
                {
                    _stringBuilder.AppendLine("Parameter " + paramName + ": " + param.ToString());
                }
            }
            catch
            {
                _stringBuilder.AppendLine("LogParam error");
            }
        }


        /// <summary>
        /// Log the layer parameter
        /// </summary>
        /// <param name="paramName">parameter name</param>
        /// <param name="layer">parameter</param>
        public void LogParamLayer(string paramName, Layer layer)
        {
            try
            {
                if (layer == null)
                {
                    _stringBuilder.AppendLine("Parameter " + paramName + " is null");
                }
                else
                {
                    // No separator is added between the layer text, "Type:" and "ObjectCount:", so
                    // the three values run together on one line.
                    _stringBuilder.AppendLine("Parameter " + paramName + ": " + layer.ToString() +
                        "Type: " + layer.Type.ToString() + "ObjectCount: " + layer.ObjectCount.ToString());
                }
            }
            catch
            {
                _stringBuilder.AppendLine("LogParamLayer error");
            }
        }

        /// <summary>
        /// Logs whether a certain object is null
        /// </summary>
        /// <param name="pointer">object</param>
        /// <param name="pointerName">pointer name</param>
        public void LogPointerIfNull(object pointer, string pointerName)
        {
            try
            {
                if (pointer == null)
                {
                    _stringBuilder.AppendLine("The pointer " + pointerName + " is null");
                }
            }
            catch
            {
                _stringBuilder.AppendLine("LogPointerIfNull error");
            }
        }

        /// <summary>
        /// Logs a single message
        /// </summary>
        /// <param name="message">message</param>
        public void LogMessage(string message)
        {
            try
            {
                _stringBuilder.AppendLine(message);
            }
            catch
            {
                _stringBuilder.AppendLine("LogMessage error");
            }
        }

        /// <summary>
        /// Log whether a layer is valid
        /// </summary>
        /// <param name="layer">layer</param>
        /// <param name="mustBeOpen">whether the layer must be open</param>
        public void LogLayerIfNotValid(Layer layer, bool mustBeOpen)
        {
            // The checks run in order and stop at the first failure, so a null or disposed layer
            // is never asked for its Key, Name or open state.
            try
            {
                if (layer == null)
                {
                    _stringBuilder.AppendLine("Layer is null");
                    return;
                }
                if (layer.IsDisposed)
                {
                    _stringBuilder.AppendLine("Layer is disposed");
                    return;
                }

                // Existence is checked against the current project's layer collection by key, so
                // this step needs GuiManager.RegioApplication.Project to be available; if it
                // throws, the catch writes the generic error line instead.
                if (!GuiManager.RegioApplication.Project.Layers.Exist(layer.Key))
                {
                    _stringBuilder.AppendLine("Layer " + layer.Name + " does not exist");
                    return;
                }

                // Open state is only reported when the caller asks for it, and only after the
                // layer is known to exist in the project.
                if (mustBeOpen && !layer.IsLocalOpen)
                {
                    _stringBuilder.AppendLine("Layer " + layer.Name + " is not open");
                }
            }
            catch
            {
                _stringBuilder.AppendLine("LogLayerIfNotValid error");
            }
        }

        /// <summary>
        /// Logs a layout array
        /// </summary>
        /// <param name="layouts">input array</param>
        /// <param name="arrayName">array name</param>
        public void LogLayoutArray(Layout[] layouts, string arrayName)
        {
            // An exception part way through the loop leaves the entries already written in place
            // and adds the error line, but the closing "End Logging" line is then missing.
            try
            {
                _stringBuilder.AppendLine("Logging LayoutArray: " + arrayName);
                if (layouts == null)
                {
                    _stringBuilder.AppendLine(arrayName + " is null");
                    return;
                }

                _stringBuilder.AppendLine("Length: " + layouts.Length.ToString());

                // Null and disposed entries are reported by their array index and skipped, so Name
                // and IsLocalOpen are only read from live layouts.
                for (int i = 0; i < layouts.Length; i++)
                {
                    if (layouts[i] == null)
                    {
                        _stringBuilder.AppendLine("Layout " + i.ToString() + " is null");
                        continue;
                    }

                    if (layouts[i].IsDisposed)
                    {
                        _stringBuilder.AppendLine("Layout " + i.ToString() + " is disposed");
                        continue;
                    }

                    // A layout that is not open locally is written with " (Close)".
                    string open = layouts[i].IsLocalOpen ? " (Open)" : " (Close)";

                    _stringBuilder.AppendLine(layouts[i].Name + open);
                }
                _stringBuilder.AppendLine("End Logging LayoutArray: " + arrayName); 
            }
            catch
            {
                _stringBuilder.AppendLine("LogLayoutArry error");
            }
        }

        /// <summary>
        /// End logging
        /// </summary>
        public void Finish()
        {
            // Nothing prevents more lines from being appended after this closing separator;
            // LogResult returns everything written so far, whether or not Finish was called.
            _stringBuilder.AppendLine("-----------------------------------");
        }

        /// <summary>
        /// Gets the log result
        /// </summary>
        public string LogResult
        {
            get
            {
                return _stringBuilder.ToString();
            }
        }
    }
}
