/*
 * Defines a fixed set of string constants whose values all equal their own constant names, for use
 * as keys.
 */
namespace SymeLor.GeoMarketing.EditorApi
{
    /// <summary>
    /// Has no access modifier, so it is internal and visible only inside this assembly; the const
    /// values are compiled straight into any code that uses them.
    /// </summary>
    class ToolKey
    {
        #region constants

        /// <summary>
        /// Each value should stay unique so that no two keys compare equal.
        /// </summary>
        public const string Editor = "Editor";
        public const string StartEditor = "StartEditor";
        public const string DeleteObjectPart = "DeleteObjectPart";
        public const string SeparateObjectPart = "SeparateObjectPart";
        public const string SeparateObjectToParts = "SeparateObjectToParts";
        public const string MergeObjects = "MergeObjects";
        public const string MergeByValue = "MergeByValue";
        public const string SplitObject = "SplitObject";
        public const string ErrorCheck = "ErrorCheck";
        public const string Generalize = "Generalize";
        public const string CopyObjectsTo = "CopyObjectsTo";
        public const string AdjustImage = "AdjustImage";
        public const string ChangeSegmentation = "ChangeSegmentation";
        #endregion

    }
}
