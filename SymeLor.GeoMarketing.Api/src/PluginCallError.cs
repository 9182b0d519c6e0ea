namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Holds information about one error that occured when calling a plugin method.
    /// </summary>
    public class PluginCallError
    {
        private string _PluginName;
        private string _MethodName;
        private string _Description;

        /// <summary>
        /// Only created inside this assembly; all values are fixed after construction.
        /// </summary>
        internal PluginCallError(string pluginName, string methodName, string description)
        {
            _PluginName = pluginName;
            _MethodName = methodName;
            _Description = description;
        }

        /// <summary>
        /// Returns the name of the plugin for which the method was called.
        /// </summary>
        public string PluginName
        {
            get { return _PluginName; }
        }

        /// <summary>
        /// Returns the method name that was called.
        /// </summary>
        public string MethodName
        {
            get { return _MethodName; }
        }

        /// <summary>
        /// Returns a description of the error that occured.
        /// </summary>
        public string Description
        {
            get { return _Description; }
        }
    }
}
