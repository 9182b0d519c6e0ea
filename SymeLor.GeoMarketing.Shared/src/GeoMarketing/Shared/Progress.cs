namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// State of a running operation as the progress handlers show it: an ID (a string table key,
    /// formatted with FormatArgs) or a plain Text, a range and a value. A progress can have one
    /// child at a time, one level deeper; the root tells how many levels the display needs.
    /// Cancelling is a flag that the running code polls.
    /// </summary>
    public class Progress
    {
        private string _id;
        private int _minimum;
        private int _maximum;
        private int _value;
        private int _maxLevelCount;
        private bool _canCancel;
        private bool _cancelled;
        private bool _isLast = true;
        private bool _useText;
        private string _text = string.Empty;
        private object _formatArgs;
        private Progress _parent;
        private Progress _child;

        /// <summary>
        /// A progress without a range yet (0 to 0).
        /// </summary>
        public Progress(string id)
            : this(id, 0, 0, 0, false)
        {
        }

        public Progress(string id, int minimum, int maximum)
            : this(id, minimum, maximum, 0, false)
        {
        }

        /// <summary>
        /// subLevels is the number of child levels below this progress, so a root made with 0 is
        /// shown as a single bar.
        /// </summary>
        public Progress(string id, int minimum, int maximum, int subLevels)
            : this(id, minimum, maximum, subLevels, false)
        {
        }

        public Progress(string id, int minimum, int maximum, int subLevels, bool canCancel)
        {
            _id = id;
            _minimum = minimum;
            _maximum = maximum;
            _value = minimum;
            _maxLevelCount = subLevels + 1;
            _canCancel = canCancel;
        }

        /// <summary>
        /// Creates the next level below this one; it replaces a previous child. The child can be
        /// cancelled when this progress can, and counts as cancelled while this one is.
        /// </summary>
        public Progress CreateChild(string id, int minimum, int maximum)
        {
            return CreateChild(id, minimum, maximum, _canCancel);
        }

        public Progress CreateChild(string id, int minimum, int maximum, bool canCancel)
        {
            Progress child = new Progress(id, minimum, maximum, 0, canCancel);
            child._parent = this;
            _child = child;
            return child;
        }

        /// <summary>
        /// Sets the cancel flag on every level, from the root down to the deepest child.
        /// </summary>
        public void CancelAll()
        {
            Progress root = this;
            while (root._parent != null) root = root._parent;
            for (Progress p = root; p != null; p = p._child) p._cancelled = true;
        }

        public void IncreaseValue(int amount)
        {
            _value += amount;
        }

        public void SetFormatArgs(params object[] args)
        {
            _formatArgs = args;
        }

        public string ID
        {
            get { return _id; }
        }

        public int Minimum
        {
            get { return _minimum; }
            set { _minimum = value; }
        }

        public int Maximum
        {
            get { return _maximum; }
            set { _maximum = value; }
        }

        public int Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public bool CanCancel
        {
            get { return _canCancel; }
            set { _canCancel = value; }
        }

        /// <summary>
        /// A level counts as cancelled when it or any level above it is.
        /// </summary>
        public bool Cancelled
        {
            get { return _cancelled || (_parent != null && _parent.Cancelled); }
            set { _cancelled = value; }
        }

        /// <summary>
        /// False while more progresses of the same run follow, so the display stays up between
        /// them.
        /// </summary>
        public bool IsLast
        {
            get { return _isLast; }
            set { _isLast = value; }
        }

        /// <summary>
        /// When set, Text is shown instead of the string table text of ID.
        /// </summary>
        public bool UseText
        {
            get { return _useText; }
            set { _useText = value; }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        /// <summary>
        /// The arguments given to SetFormatArgs, as an object[].
        /// </summary>
        public object FormatArgs
        {
            get { return _formatArgs; }
        }

        public Progress Parent
        {
            get { return _parent; }
        }

        public Progress Child
        {
            get { return _child; }
        }

        public bool IsRoot
        {
            get { return _parent == null; }
        }

        /// <summary>
        /// 0 for the root, one more for each child level.
        /// </summary>
        public int Level
        {
            get { return _parent == null ? 0 : _parent.Level + 1; }
        }

        /// <summary>
        /// The number of levels the root was made for.
        /// </summary>
        public int MaxLevelCount
        {
            get { return _parent == null ? _maxLevelCount : _parent.MaxLevelCount; }
        }
    }
}
