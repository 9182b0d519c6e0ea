using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Threading;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// Resource managing device for both undoable and read-only operations.
    /// </summary>
    public class Transaction
    {
        /// <summary>
        /// Lock timeout in milliseconds.
        /// Originally, this was set to 30000.
        /// Analyzing situations that triggered this value,
        /// it became clear that it would only occur in a
        /// deadlock, and thus rather 10s is a reasonable
        /// time to wait before giving up.
        /// </summary>
        private const int TIMEOUT = 10000;

        /// <summary>
        /// Maximum number of label renderers whose draw method
        /// is executed to create the rectangle of a redraw area.
        /// The higher this number is, the longer it takes to
        /// calculate the redraw areas, but the smaller they become.
        /// </summary>
        internal const int LABEL_REDRAW_MAX_OBJECTS = 50;

        /// <summary>
        /// The number of passes of the LabelRedraw rectangle growing algorithm.
        /// Figure 1: Start
        /// Figure 2: End of the 1. Pass (done in the Draw method of the label renderer)
        /// Figure 3: End of the growing algorithm of the 2. Pass
        /// This leads to successfully growing the rectangle to be drawn such that
        /// no partial texts are drawn after invokation of the draw method.
        /// The initial draw task may be aborted, when the rectangle has to grow by more
        /// than 50 label renderers. By repeating the growing algorithm ones more, the
        /// rectangle expands by factor 51^2 = 2601 (sqaure!), which has been assumed
        /// to be sufficient. In certain edge cases the number of 50 label renderers may be
        /// not adequate, but this scenario is rather unlikely.
        /// 
        /// E.g. a customer is looking at several segment labels. They are part of the initial
        /// rectangle. Someone else opens another project with a layer located within the 
        /// region of interest of the customer and starts turning the displayed values off
        /// such that the layer in question is not drawn anymore, but its labels are.
        /// After that a layer next to it receives new data, which leads to an additional 
        /// redraw rectangle. So, the rectangle intercepting with the previously unknown
        /// labels is there now and will be detected this time and its renderers will be
        /// redrawn.
        /// </summary>
        private const int LABEL_REDRAW_MAX_ITERATIONS = 2;
        
        private Project _project;
        private Dictionary<ProjectMember, bool> _changedMembers;
        private string _description;
        private Dictionary<TransactionLock, bool> _heldLocks;
        private int _mainTransactionLevel, _backgroundTransactionLevel;
        private Thread _creatorThread;
        private Dictionary<ulong, string> _backgroundTasks;
        private Dictionary<EventHub.SenderTypePair, object> _changes;
        private Dictionary<IUndoSubject, IMemento> _mementos;
        private CoverageList _rawDataCoverage;
        private Dictionary<IUndoSubject, int> _undoSubjectKeys;
        private bool _undoable, _cancelled;
        private long _timestamp;
        private bool _rollbackPossible;
        private bool _disposed;
        private Queue<WaitCallback> _queuedActions;
        private List<ProjectMember> _createdMembers;
        private UpdateCookie _updateCookie = new UpdateCookie();
        private bool _newChanges, _replay;
        private bool _committing;

        /// <summary>
        /// Renderers as keys and the area in whichs labels have been overwritten are saved here.
        /// If any change in one of the renderer happen, only certain labels have to be redrawn.
        /// The knowledge in which area or because the entire label layer is affected is collected here.
        /// Once a render area is known and all redraw areas are collected, they are finally sent to the
        /// map layer which triggers the redraw for the entire layer.
        /// 
        /// The renderer of prime interest which is redrawn iteratively is the segment label renderer.
        /// This is because it increases independ of its inner coordinate system (default: 10^9).
        /// MapInfo geo coordinates it only spans @15m. Normal labels in inner coordinates are
        /// cliped at the Segment rectangles, which keeps them small enough in world extends.
        /// </summary>
        /// <returns>Mapping: Label renderers <-> Rectangle of label that would be redrawn</returns>
        /// <note>Note that the dictionary needs to be ordered for this functionality!</note>
        private Dictionary<Renderers.LabelRenderer, LabelRedrawRecord> _labelRedrawRects;

        /// <summary>
        /// Creates a new transaction and announces its start.
        /// </summary>
        /// <param name="description">Description of the transaction; null for transactions without change tracking.</param>
        /// <param name="project">Project the transaction belongs to, or null.</param>
        public Transaction(string description, Project project)
        {
            _heldLocks = new Dictionary<TransactionLock, bool>();
            _mainTransactionLevel = 1;
            _backgroundTransactionLevel = 0;
            _creatorThread = Thread.CurrentThread;
            _backgroundTasks = new Dictionary<ulong, string>();
            _changes = new Dictionary<EventHub.SenderTypePair, object>();
            _mementos = new Dictionary<IUndoSubject, IMemento>();
            _rawDataCoverage = new CoverageList();
            _undoSubjectKeys = new Dictionary<IUndoSubject, int>();
            _project = project;
            _description = description;
            // Transactions without a project start out as not undoable.
            _undoable = project != null;
            _rollbackPossible = true;
            _cancelled = false;
            // Only described transactions track changed members and listen for events. Without a
            // description, nothing is recorded for replay.
            if (_description != null)
            {
                _changedMembers = new Dictionary<ProjectMember, bool>();
                EventHub.Register(HandleEvents);
            }
            // The pool thread is tagged with this transaction so that work on that thread can be
            // associated with it.
            if (PrioritizableThreadPool.OnPool)
            {
                PrioritizableThreadPool.SetTag(PrioritizableThreadPool.MyID, this);
            }
            EventHub.FireEvent(this, null, EventHub.EventType.TransactionStarted, true, _description != null);
        }

        /// <summary>
        /// Decides wether a rectangle needs to be redrawn globally or not.
        /// Returns true if the rectangle covers everything or if the rectangle
        /// contains more labels than allowed (by constant). In the second case
        /// it is not worth the computation time
        /// to calculate the rectangles since there is too many of them.
        /// </summary>
        /// <param name="renderer">Renderer, whose rectangle may be replaced by an infinite</param>
        /// <returns>wether the layer redraw is performed globally or singular rectangles</returns>
        public bool RedrawsGlobally(Renderers.LabelRenderer renderer)
        {
            ThreadSync.Enter(this);
            try
            {
                // A renderer with no record yet, or no collection at all, is reported as not
                // global.
                return (_labelRedrawRects != null && _labelRedrawRects.ContainsKey(renderer)
                        && _labelRedrawRects[renderer].RedrawsGlobally);
            }
            finally
            {
                ThreadSync.Exit(this);
            }
        }


        /// <summary>
        /// Collects the rectangles of presently drawn labels in an attribute
        /// within the transaction. Once all labels have been redrawn, the unions
        /// of the rectangles are send to the map layer as reason for redraw (without
        /// creating any changes in memory of the map layer). This in turn leads
        /// to a redraw of the entire layer.
        /// </summary>
        /// <note>
        /// Note: Collected rectangles are saved for the transaction, but the transaction
        /// may be in global redraw mode, whenn there are too many overlapping labels.
        /// This step is just circumventing such problems by increasing the single
        /// rectangles to redraw in a predefined number of iterations.
        /// </note>
        /// <param name="renderer">wether the label renderer redraws globally or not</param>
        /// <param name="rectangle">as given</param>
        public void HandleLabelRedraw(Renderers.LabelRenderer renderer, RectF rectangle)
        {
            ThreadSync.Enter(this);
            try
            {
                if (_labelRedrawRects == null)
                {
                    _labelRedrawRects = new Dictionary<Renderers.LabelRenderer, LabelRedrawRecord>();
                }

                // The first rectangle for a renderer creates its record. Later ones are merged
                // into it, so each renderer ends up with one growing area.
                if (!_labelRedrawRects.ContainsKey(renderer))
                {
                    // this is the first rectangle to add to the renderer
                    _labelRedrawRects[renderer] = new LabelRedrawRecord(rectangle);
                }
                else
                {
                    // renderer exists already
                   
                    // add the redraw rect which results from the drawing action
                    _labelRedrawRects[renderer].Add(rectangle);
                }
            }
            finally
            {
                ThreadSync.Exit(this);
            }
        }

        /// <summary>
        /// Draws all rectangles of the label renderers which have been overwritten by drawing
        /// a rectangle. In the general case, it will happen the union of all rectangles has to be drawn,
        /// but due to label layer renderers being drawn multiple times (this is because multiple
        /// segementInfromationTable drawings may label locations of multiple rends which causes multiple
        /// segmentlabelrenderer draw methods to be called) the rectangles get bigger than it would otherwise
        /// happen since each (sued) renderer is drawn only once, but sometimes multiple times, so that
        /// the burden ist shared by whenever segement labels are drawn on top of a layer with segment labels,
        /// everyone is redrawn with the complete rectangle, which may be processed more than once, because
        /// multiple upstream draw calls caused multiple draws of the segementInformationTable, which in turn
        /// caused the rect to grow.
        /// So it happens, that worst case, a bunch of 3 highly overlapping rends with segment labels causes
        /// one of them being drawn enlarged by factor 9 and so on. On the other side, usual cases have
        /// 2-9 layers, with mostly one of them having segment labels. In this case, at worst the rectangle
        /// is blown by factor 3, with the segment label layer being redrawn up to three times.
        /// Was: average example from GM studio: the sled nested been drawn 3.8 times over a labels layer
        /// in two nesting iterations. example: bk-sozialhilfe-uschl hinzufuegen, 2. ebene. reggierungsbezirk 
        /// unschlagen, dann stadt kassel dazu. -> kassel 3 mal, stadt 9 mal (3x3).
        /// On a long run, either the repeated labels could be detected using colored renderer segment labels
        /// or segmentInformationTable was not inspected so deeply. It is worth mentioning, as of today
        /// it is not clear why the segmentInformationTable is called multiple times. Probably not
        /// only for the first table, but  for  all. Sub rends are not drawn multiple times though.
        /// 
        /// Also note that the single Draw() of the CompoundLayerRenderer which include data will trigger
        /// this method every time, which multuiplies number of calls of this method with the number of label
        /// layers in the worst case, but there are two reasons  why it does not: First one is, that
        /// all locations with data are excluded, since their labels are ment to be hidden. The second one
        /// is just a program state coincidence, which is the property of _labelRedrawRect to be devoid
        /// after the method was last called. The probability to renew the rect is just small, because
        /// the data renderers draw the innermost sleds, which are a known property of the MapImageDrawContext.
        /// In the unusual case a new opened project introduces new innermost sleds, the rects are covering
        /// the slightly increased area. Downside: this is pointless, since nobody will recognize the
        /// increased rect.
        /// Process is: CompoundLayerRenderer.Draw triggers segmentinformationtable for the renderer.
        /// It is drawn once. If it is not included in a new opened project, it is not drawn anymore.
        /// The mapImageDrawContext check, if the underlaying rends are already at the places in question.
        /// If so, the renderers are dirty and not included.
        /// </summary>
        /// <note>
        /// Note the _labelRedrawRects is assumed to be ordered, where the order corresponds to the one which
        /// was used in the draw operation. Since this is a Dictionary, some implementation mimicing a HashMap maybe,
        /// it is assumed to be ordered.
        /// </note>
        public void FinishLabelRedraw()
        {
            // Commit calls this before locks are released. After this runs the records are
            // discarded, so a later HandleLabelRedraw starts a fresh collection.
            ThreadSync.Enter(this);
            try
            {
                if (_labelRedrawRects == null)
                {
                    return;
                }

                foreach (KeyValuePair<Renderers.LabelRenderer, LabelRedrawRecord> pair in _labelRedrawRects)
                {
                    // Disposed renderers get no redraw area. Their record is dropped together with
                    // all others below.
                    if (!pair.Key.IsDisposed)
                    {
                        // Is the current renderer redrawing globally?
                        for (int it=0; ; ++it)
                        {
                            // Growing stops after LABEL_REDRAW_MAX_ITERATIONS passes, or as soon
                            // as the record already counts as global. In either case the rectangle
                            // is replaced by infinite bounds, so the whole layer is redrawn.
                            if (it >= LABEL_REDRAW_MAX_ITERATIONS || pair.Value.RedrawsGlobally)
                            {

                                // start globally in future extends
                                pair.Value.Rectangle = new RectF(float.NegativeInfinity,
                                    float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity);
                                break;
                            }
                            else
                            {
                                // The rectangle from before this pass is kept so that growth can
                                // be detected. If no overlapping label widened it, further passes
                                // would find the same labels, and the loop ends.
                                RectF overlappingLabelRect = pair.Value.Rectangle;

                                // do not redraw globally
                                // obtain overlapping labels to the rectangle 
                                foreach (RectF rect in pair.Key.GetOverlappingLabelRects(overlappingLabelRect))
                                {
                                    // grow existing rectangle in update record
                                    pair.Value.Add(rect);

                                    // Once more than LABEL_REDRAW_MAX_OBJECTS rectangles are
                                    // merged, Count alone makes RedrawsGlobally true. The
                                    // rectangle is widened to infinite bounds and the remaining
                                    // overlaps are not examined.
                                    if (pair.Value.Count > LABEL_REDRAW_MAX_OBJECTS)
                                    {
                                        // expand to buy the rest, i.e. too many label renderers potential overwritten
                                        pair.Value.Rectangle = new RectF(float.NegativeInfinity,
                                            float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity);
                                        
                                        // rect is set - leave the inner loop
                                        break;
                                    }
                                }

                                // when nothing has been changed
                                // leave loop
                                if (pair.Value.Rectangle.Equals(overlappingLabelRect))
                                {
                                    break;
                                }
                            }
                        }



                        ((MapLayer)pair.Key.MapLayer).AddRedrawRectangle(
                            pair.Value.Rectangle, true);
                    }
                }

                // forget about all the labels
                // also there is no need so deregister handle label redraw
                _labelRedrawRects = null;
            }
            finally
            {
                ThreadSync.Exit(this);
            }
        }

        /// <summary>
        /// Is the transaction re-doing or un-doing itself? If so, some sanity checks
        /// should not be performed or some actions should be postponed.
        /// </summary>
        public bool IsReplay { get { return _replay; } }

        /// <summary>
        /// Returns the project this transaction belongs to or null if it does not apply for a specific project.
        /// </summary>
        public Project Project { get { return _project; } }

        /// <summary>
        /// When events are fired that require tranasction support, the
        /// sender calls this method to mark a change. The transaction
        /// either logs these changes to send them after a commit or 
        /// (in case of a rollback) to send them to the sender again.
        /// </summary>
        /// <param name="ta"></param>
        /// <param name="sender"></param>
        /// <param name="type"></param>
        /// <param name="postEvent"></param>
        /// <param name="args"></param>
        private void HandleEvents(Transaction ta, IEventSource sender, EventHub.EventType type,
            bool postEvent, params object[] args)
        {
            if (ta != this)
            {
                return;
            }
            if (_disposed)
            {
                return;
            }
            // During replay (rollback or undo) the events fired by this transaction itself are not
            // recorded again.
            if (!_replay)
            {
                if (sender != null && sender.SaveForReplay(type))
                {
                    // This is set before the lock is taken. Commit's loop checks it to fire
                    // another TransactionCommit round.
                    _newChanges = true;
                    ThreadSync.Enter(_changes);
                    try
                    {
                        EventHub.SenderTypePair kvp = new EventHub.SenderTypePair(sender, type);
                        // A new key, or one whose stored value is null, takes the current
                        // arguments as they are. A single ObjectRange is kept unwrapped so it can
                        // later be combined. Other argument arrays are copied so the caller's
                        // array can change freely.
                        if (!_changes.ContainsKey(kvp) || _changes[kvp] == null)
                        {
                            if (args == null || args.Length == 0)
                            {
                                _changes[kvp] = null;
                            }
                            else if (args.Length == 1 && args[0] is EventHub.ObjectRange)
                            {
                                _changes[kvp] = args[0];
                            }
                            else
                            {
                                _changes[kvp] = args.Clone();
                            }
                        }
                        else
                        {
                            if (args != null && args.Length > 0)
                            {
                                // Two ranges are combined into one. Any other mix is flattened
                                // into one object array without duplicates. For example, stored
                                // {a, b} with new args {b, c} becomes {a, b, c}.
                                if (args[0] is EventHub.ObjectRange && _changes[kvp] is EventHub.ObjectRange)
                                {
                                    _changes[kvp] = ((EventHub.ObjectRange)args[0]).Combine((EventHub.ObjectRange)_changes[kvp]);
                                }
                                else
                                {
                                    List<object> changedObjects = new List<object>();
                                    if (_changes[kvp] is object[])
                                    {
                                        changedObjects.AddRange((object[])_changes[kvp]);
                                    }
                                    else
                                    {
                                        changedObjects.Add(_changes[kvp]);
                                    }
                                    foreach (object key in args)
                                    {
                                        if (!changedObjects.Contains(key))
                                        {
                                            changedObjects.Add(key);
                                        }
                                    }
                                    _changes[kvp] = changedObjects.ToArray();
                                }
                            }
                        }
                    }
                    finally
                    {
                        ThreadSync.Exit(_changes);
                    }
                }
            }
        }

        /// <summary>
        /// The update cookie records all resources that have been modified and need update.
        /// </summary>
        public UpdateCookie UpdateCookie { get { return _updateCookie; } }

        /// <summary>
        /// Add a member that has been created within this transaction.
        /// </summary>
        /// <param name="member">Created project member.</param>
        public void AddCreatedMember(ProjectMember member)
        {
            if (_createdMembers == null)
            {
                _createdMembers = new List<ProjectMember>();
            }
            _createdMembers.Add(member);
        }

        /// <summary>
        /// Determine wether a project member has been created in this
        /// transaction.
        /// </summary>
        /// <param name="member">Project member to check.</param>
        /// <returns>True if created in this transaction.</returns>
        public bool Created(ProjectMember member)
        {
            if (_createdMembers == null)
            {
                return false;
            }
            return _createdMembers.Contains(member);
        }

        /// <summary>
        /// Destroy all members that have been added to the transaction
        /// and not be committed yet.
        /// </summary>
        public void DestroyCreatedMembers()
        {
            if (_createdMembers == null)
            {
                return;
            }
            foreach (ProjectMember member in _createdMembers)
            {
                member.DeleteData(false);
            }
        }

        /// <summary>
        /// Guess the size to keep track of within changes for this transaction.
        /// </summary>
        /// <returns>Size guess in bytes to keep track of.</returns>
        private static int ChangeSizeGuess(Dictionary<EventHub.SenderTypePair, object> changes)
        {
            // This is a rough estimate. The base is 256, plus 64 for each entry and 4 for each
            // element of collection values. For example, two entries, one of them an array of 10,
            // give 256 + 128 + 40 = 424.
            int size = 256;
            foreach (object args in changes.Values)
            {
                size += 64;
                if (args is System.Collections.ICollection)
                {
                    size += 4 * ((System.Collections.ICollection)args).Count;
                }
            }
            return size;
        }

        /// <summary>
        /// Returns an guess on the amount of memory consumed by this transaction.
        /// </summary>
        public int MemorySize
        {
            get
            {
                int size = 256; // guess
                size += ChangeSizeGuess(_changes);
                size += _rawDataCoverage.MemorySize;
                foreach (IMemento m in _mementos.Values)
                {
                    size += m.MemorySize;
                }
                return size;
            }
        }

        /// <summary>
        /// Queues an action to be performed immediately after the transaction has ben finished (committed or
        /// rolled back).
        /// </summary>
        /// <param name="action"></param>
        public void QueueAction(WaitCallback action)
        {
            ThreadSync.Enter(this);
            try
            {
                if (_queuedActions == null)
                {
                    _queuedActions = new Queue<WaitCallback>();
                }
                _queuedActions.Enqueue(action);
            }
            finally
            {
                ThreadSync.Exit(this);
            }
        }

        /// <summary>
        /// Turns of the rollback feature for the transaction. This implies that certain changes
        /// cannot be undone or rolled back anymore. By hinting the transaction that no rollback
        /// will be needed, the rollback section of the code can be optimized to do nothing.
        /// </summary>
        public void DisableRollback()
        {
            // Rollback and undo data are discarded here, so the change can no longer be reversed.
            // The held locks are made upgradable because they are no longer needed for restoring.
            _rollbackPossible = false;

            _undoable = false;
            Backend.RawUndoDataStore.Finish(this, false);
            Backend.RawUndoDataStore.Delete(this);
            _mementos.Clear();
            _rawDataCoverage.Clear();

            ThreadSync.Enter(_heldLocks);
            try
            {
                foreach (TransactionLock txLock in _heldLocks.Keys)
                {
                    txLock.MakeUpgradable(this);
                }
            }
            finally
            {
                ThreadSync.Exit(_heldLocks);
            }
        }
        
        /// <summary>
        /// Increases the transaction level (main or background) if the current
        /// thread has already locked the transaction.
        /// This method is called from within specialized methods of the transaction class.
        /// </summary>
        public void IncreaseTransactionLevel()
        {
            // Levels are not raised on a finished or cancelled transaction. Calls from the creator
            // thread nest the main level, and calls from any other thread count as background
            // work.
            if (_mainTransactionLevel == 0 || _cancelled)
            {
                return;
            }

            if (Thread.CurrentThread == _creatorThread)
            {
                ++_mainTransactionLevel;
            }
            else
            {
                Interlocked.Increment(ref _backgroundTransactionLevel);
                ThreadSync.Enter(_backgroundTasks);
                try
                {
                    if (PrioritizableThreadPool.OnPool)
                    {
                        // Pool threads register their task ID so that WaitForBackgroundTasks can
                        // cancel and join them.
                        _backgroundTasks[PrioritizableThreadPool.MyID] = null;
                    }
                }
                finally
                {
                    ThreadSync.Exit(_backgroundTasks);
                }
            }
        }

        public void IncreaseBackgroundTransactionLevel()
        {
            Interlocked.Increment(ref _backgroundTransactionLevel);
        }

        public void DecreaseBackgroundTransactionLevel()
        {
            Interlocked.Decrement(ref _backgroundTransactionLevel);
        }

        public void AddBackgroundTask(ulong taskID)
        {
            ThreadSync.Enter(_backgroundTasks);
            try
            {
                _backgroundTasks[taskID] = null;
            }
            finally
            {
                ThreadSync.Exit(_backgroundTasks);
            }
        }

        /// <summary>
        /// Returns the main transaction level.
        /// </summary>
        public int MainTransactionLevel { get { return _mainTransactionLevel; } }

        /// <summary>
        /// Returns the background transaction level. 
        /// </summary>
        public int BackgroundTransactionLevel { get { return _backgroundTransactionLevel; } }

        /// <summary>
        /// Returns the description given at creation.
        /// </summary>
        public string Description { get { return _description; } }

        /// <summary>
        /// Returns the time stamp of the transaction.
        /// </summary>
        public long Timestamp { get { return _timestamp; } }

        /// <summary>
        /// Determines whether write locks are permitted on this transaction or not.
        /// </summary>
        public bool CanUseWriteLocks { get { return _description != null || !_rollbackPossible; } }

        /// <summary>
        /// Adds a read or write lock to the transaction.
        /// </summary>
        /// <param name="rwLock">The lock to add.</param>
        /// <param name="writeLock">The kind of lock to add.</param>
        public void AddLock(TransactionLock rwLock, bool writeLock)
        {
            ThreadSync.Enter(_heldLocks);
            try
            {
                if (writeLock)
                {
                    rwLock.AcquireWriterLock(this, TIMEOUT);
                    // Only write-locked members are recorded as changed. These are the members
                    // whose undo stacks are updated.
                    if (_changedMembers != null)
                    {
                        _changedMembers[rwLock.Owner] = true;
                    }
                }
                else
                {
                    rwLock.AcquireReaderLock(this, TIMEOUT);
                }
                if (!_heldLocks.ContainsKey(rwLock))
                {
                    _heldLocks.Add(rwLock, true);
                }
            }
            finally
            {
                ThreadSync.Exit(_heldLocks);
            }
        }

        /// <summary>
        /// Adds a read lock with a cancel callback.
        /// </summary>
        /// <param name="rwLock">The lock to add.</param>
        /// <param name="writeLock">The kind of lock to add.</param>
        /// <param name="cancelled">A callback.</param>
        internal void AddLock(TransactionLock rwLock, bool writeLock, FutureCancelCallback cancelled)
        {
            ThreadSync.Enter(_heldLocks);
            try
            {
                if (writeLock)
                {
                    rwLock.AcquireWriterLock(this, TIMEOUT);
                    if (_changedMembers != null)
                    {
                        _changedMembers[rwLock.Owner] = true;
                    }
                }
                else
                {
                    rwLock.AcquireReaderLock(this, TIMEOUT, cancelled);
                    // If the cancel callback fires and the reader lock ends up not held, the lock
                    // is not recorded. ReleaseLocks then never tries to release it.
                    if (!rwLock.IsReaderLockHeld(this)) { return; }
                }
                if (!_heldLocks.ContainsKey(rwLock))
                {
                    _heldLocks.Add(rwLock, true);
                }
            }
            finally
            {
                ThreadSync.Exit(_heldLocks);
            }
        }

        /// <summary>
        /// Determines whether the transaction holds a lock on the passed project member.
        /// </summary>
        /// <param name="pm">The project member to be tested.</param>
        /// <returns>True if the transaction holds a lock for the member, otherwise false.</returns>
        public bool HoldsLock(ProjectMember pm)
        {
            Dictionary<TransactionLock, bool> heldLocks = _heldLocks;
            ThreadSync.Enter(heldLocks);
            try
            {
                foreach (TransactionLock txLock in heldLocks.Keys)
                {
                    if (txLock.Owner == pm) { return true; }
                }
                return false;
            }
            finally
            {
                ThreadSync.Exit(heldLocks);
            }
        }

        /// <summary>
        /// Commits the current transaction.
        /// </summary>
        /// <param name="undoing">True if being undone or redone, otherwise false.</param>
        /// <returns>True if the transaction has actually been committed, otherwise false.</returns>
        public bool Commit(bool undoing)
        {
            // already cancelled
            if (_cancelled)
            {
                return true;
            }

            if (_mainTransactionLevel == 0)
            {
                // not committed
                return false;
            }

            // prevent nexted invocation
            if (_committing)
            {
                return false;
            }

            // Commits from threads other than the creator only end one background level. Only the
            // creator thread can finish the transaction.
            if (Thread.CurrentThread != _creatorThread)
            {
                if (_backgroundTransactionLevel > 0)
                {
                    Interlocked.Decrement(ref _backgroundTransactionLevel);
                }
                return false;
            }

            // Nested transactions on the creator thread only decrement the level. The real commit
            // happens when the outermost level reaches 0.
            --_mainTransactionLevel;
            if (_mainTransactionLevel == 0)
            {
                // Background work must finish before the final change set is evaluated, because it
                // may still add changes.
                WaitForBackgroundTasks();

                _committing = true;
                // Resolving pending updates may fire further change events, and firing
                // TransactionCommit may cause new changes or new pending updates. The loop runs
                // until a full round produces neither.
                while (_newChanges || _updateCookie.Pending)
                {
                    if (_updateCookie.Pending)
                    {
                        _updateCookie.Resolve(this);
                    }
                    if (_newChanges)
                    {
                        _newChanges = false;
                        EventHub.FireEvent(this, null, EventHub.EventType.TransactionCommit, false);
                    }
                }
                FinishLabelRedraw();
                // The undo bookkeeping runs only if something was recorded: raw data, mementos or
                // events. A transaction that changed nothing is not put on any undo stack.
                if (Backend.RawUndoDataStore.HasUncommittedData(this) || _mementos.Count > 0 || ContainsChanges)
                {
                    Backend.RawUndoDataStore.Finish(this, true);
                    if (_project == null)
                    {
                        _undoable = false;
                    }
                    if (ContainsChanges && _project != null)
                    {
                        Hashtable chgs = EventHub.CreateChanges(_changes);
                        _project.FireChangeEvents(chgs, false);
                        WaitForBackgroundTasks();
                    }
                    // When an undo or redo is replayed, only the timestamp is taken. Undo itself
                    // moves the transaction between the stacks.
                    if (undoing)
                    {
                        _timestamp = _project.Backend.UndoTimestamp;
                    }
                    else if (_undoable)
                    {
                        _timestamp = _project.Backend.UndoTimestamp;
                        foreach (ProjectMember member in _changedMembers.Keys)
                        {
                            member.AddUndoItem(this);
                        }
                    }
                    else if (_rollbackPossible)
                    {
                        // clear the undo stack of all members
                        foreach (ProjectMember member in _changedMembers.Keys)
                        {
                            member.ClearUndoStack();
                        }
                    }
                }
                // Members created here are added to or removed from their project depending on
                // Exists. Undo toggles Exists, so this branch covers both creation and deletion on
                // replay.
                if (_createdMembers != null)
                {
                    foreach (ProjectMember member in _createdMembers)
                    {
                        EventHub.FireEvent(this, _project, EventHub.EventType.MembersChanged, false, member.Key);
                        if (member.Exists)
                        {
                            ((Project)member.Project).AddMember(member);
                        }
                        else
                        {
                            ((Project)member.Project).RemoveMember(member);
                        }
                        EventHub.FireEvent(this, _project, EventHub.EventType.MembersChanged, true, member.Key);
                        ((Project)member.Project).FireChanged(ProjectChangeTypes.OperationFinished, false, member.Key);
                        WaitForBackgroundTasks();
                    }
                }
                // Write-locked entries remain in _heldLocks after release. Undo reads them to
                // relock the same members.
                ReleaseLocks();
                _backgroundTasks = null;
                EventHub.Deregister(HandleEvents);
                _committing = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Waits for undo background tasks.
        /// </summary>
        private void WaitForBackgroundTasks()
        {
            // Task IDs are taken and cleared under the lock. Each task is cancelled and then
            // joined. The loop repeats while tasks are still counted, but it stops once no IDs are
            // registered, even if the level is still above 0.
            while (_backgroundTransactionLevel > 0)
            {
                List<ulong> keys = null;
                ThreadSync.Enter(_backgroundTasks);
                try
                {
                    keys = new List<ulong>(_backgroundTasks.Keys);
                    _backgroundTasks.Clear();
                }
                finally
                {
                    ThreadSync.Exit(_backgroundTasks);
                }
                if (keys.Count == 0)
                {
                    return;
                }
                foreach (ulong key in keys)
                {
                    PrioritizableThreadPool.CancelUserWorkItem(key);
                    PrioritizableThreadPool.Join(key);
                }
            }
        }

        /// <summary>
        /// Rolls back all changes previously made in this transaction.
        /// </summary>
        public void Rollback()
        {
            // already cancelled
            if (_cancelled)
            {
                return;
            }

            // Background work is finished first so that it cannot write after the state has been
            // restored.
            WaitForBackgroundTasks();
            _updateCookie.Clear();
            if (_rollbackPossible)
            {
                // Replay is switched on so that the events fired below are not recorded into
                // _changes while it is being enumerated.
                bool oldReplay = _replay;
                _replay = true;
                // Events are fired in pairs. Pre-events (postEvent false) go out before the
                // mementos and raw data are restored, and post-events go out after, so listeners
                // see the change bracketed.
                foreach (KeyValuePair<EventHub.SenderTypePair, object> ev in _changes)
                {
                    if (ev.Value is object[])
                    {
                        EventHub.FireEvent(this, ev.Key.Sender, ev.Key.Type, false, (object[])ev.Value);
                    }
                    else
                    {
                        EventHub.FireEvent(this, ev.Key.Sender, ev.Key.Type, false, ev.Value);
                    }
                }
                foreach (KeyValuePair<IUndoSubject, IMemento> kvp in _mementos)
                {
                    IUndoSubject changedObject = kvp.Key;
                    changedObject.RestoreState(kvp.Value);
                }
                if (Backend.RawUndoDataStore.HasUncommittedData(this))
                {
                    Backend.RawUndoDataStore.RollbackData(this, _project, GetUndoSubjects());
                }

                foreach (KeyValuePair<EventHub.SenderTypePair, object> ev in _changes)
                {
                    if (ev.Value is object[])
                    {
                        EventHub.FireEvent(this, ev.Key.Sender, ev.Key.Type, true, (object[])ev.Value);
                    }
                    else
                    {
                        EventHub.FireEvent(this, ev.Key.Sender, ev.Key.Type, true, ev.Value);
                    }
                }
                _replay = oldReplay;
                // Created members are deleted and removed from the project only after replay has
                // been switched back off.
                if (_createdMembers != null)
                {
                    DestroyCreatedMembers();
                    foreach (ProjectMember member in _createdMembers)
                    {
                        ((Project)member.Project).RemoveMember(member);
                        ((Project)member.Project).FireChanged(ProjectChangeTypes.OperationFinished, false, member.Key);
                    }
                }
                if (ContainsChanges)
                {
                    Hashtable chgs = EventHub.CreateChanges(_changes);
                    _project.FireChangeEvents(chgs, true);
                    WaitForBackgroundTasks();
                }
            }
            // Raw undo data is deleted even when rollback is disabled. After this the transaction
            // is disposed and levels are 0, so later Commit or Rollback calls return early.
            Backend.RawUndoDataStore.Delete(this);
            ReleaseLocks();
            _backgroundTasks = null;
            EventHub.Deregister(HandleEvents);
            _cancelled = true;
            _mainTransactionLevel = 0;
            _backgroundTransactionLevel = 0;
            _disposed = true;
            _queuedActions = null;
        }

        private IUndoSubject[] GetUndoSubjects()
        {
            // The array is indexed by subject key, matching the high bits of the raw undo keys, so
            // the store can map keys back to subjects.
            IUndoSubject[] undoSubjects = new IUndoSubject[_undoSubjectKeys.Count];

            foreach (KeyValuePair<IUndoSubject, int> pair in _undoSubjectKeys)
            {
                undoSubjects[pair.Value] = pair.Key;
            }

            return undoSubjects;
        }

        /// <summary>
        /// Determines whether the transaction is on top of the undo stack of the project members
        /// corresponding to the locks held by the transaction.
        /// </summary>
        private bool TopOfUndoStack
        {
            get
            {
                // Without change tracking, _changedMembers is absent, so such a transaction is
                // never on top. With no changed members, the loop passes and the result is true.
                if (!Undoable)
                {
                    return false;
                }
                foreach (ProjectMember member in _changedMembers.Keys)
                {
                    List<Transaction> list = member.UndoStack;
                    if (list.Count == 0)
                    {
                        return false;
                    }
                    if (list[list.Count - 1] != this)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Determines whether the transaction is on top of the redo stack of the project members
        /// corresponding to the locks held by the transaction.
        /// </summary>
        private bool TopOfRedoStack
        {
            get
            {
                if (!Undoable)
                {
                    return false;
                }
                foreach (ProjectMember member in _changedMembers.Keys)
                {
                    List<Transaction> list = member.RedoStack;
                    if (list.Count == 0)
                    {
                        return false;
                    }
                    if (list[list.Count - 1] != this)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        private static int CompareByTimestamp(Transaction a, Transaction b)
        {
            return a.Timestamp.CompareTo(b.Timestamp);
        }

        /// <summary>
        /// Marks this transaction as undo or redone.
        /// </summary>
        public void Undo()
        {
            if (_disposed) { throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName); }
            // Undo opens its own transaction and sets it as current, so it cannot run while
            // another one is active.
            if (Backend.CurrentTransaction != null)
            {
                throw new InvalidOperationException("Err_CantUndoDuringTransaction");
            }

            // Check if this transaction is at the end of the undo or redo stack
            // of all members it refers to.
            bool undone = this.TopOfUndoStack;

            // Create a new transaction containing all actions that
            // are required to undo (or redo) this transaction.
            Backend.CurrentTransaction = this;
            // The new transaction shares the change map, raw coverage and subject indices with
            // this one instead of copying them. The same recorded events and offsets now describe
            // the reverse step.
            Transaction redone = new Transaction(_description, _project);
            redone._rawDataCoverage = _rawDataCoverage;
            redone._undoSubjectKeys = _undoSubjectKeys;
            redone._changes = _changes;

            // Release the current locks and obtain new locks on the involved objects
            // on behalf of the new transaction.
            Backend.CurrentTransaction = redone;
            Dictionary<TransactionLock, bool> heldLocks = _heldLocks;
            ThreadSync.Enter(heldLocks);
            try
            {
                // Reader locks are dropped. Every member that is still alive is relocked for
                // writing by the new transaction and marked dirty. Writer locks were already
                // released at commit, and the entries were only kept for this step.
                foreach (TransactionLock txLock in _heldLocks.Keys)
                {
                    if (txLock.IsReaderLockHeld(this))
                    {
                        txLock.ReleaseReaderLock(this);
                    }
                    if (txLock.Owner.Disposed) { continue; }
                    txLock.Owner.MakeDirty();
                    redone.AddLock(txLock, true);
                }
                ReleaseLocks();
            }
            finally
            {
                ThreadSync.Exit(heldLocks);
            }

            // Record all changes in the eventhub. This will be used to send events to the
            // involved sources to recover their initial state.
            redone._replay = true;
            // Pre-events go out first, state is restored next, and post-events go out last, the
            // same bracketing as in Rollback.
            foreach (KeyValuePair<EventHub.SenderTypePair, object> ev in redone._changes)
            {
                if (ev.Value is object[])
                {
                    EventHub.FireEvent(redone, ev.Key.Sender, ev.Key.Type, false, (object[])ev.Value);
                }
                else
                {
                    EventHub.FireEvent(redone, ev.Key.Sender, ev.Key.Type, false, ev.Value);
                }
            }

            // Record the state of all registered objects.
            foreach (KeyValuePair<IUndoSubject, IMemento> kvp in _mementos)
            {
                IUndoSubject changedObject = kvp.Key;
                // Restores run in a fixed order: other objects first, then pages, then sections,
                // and project members last.
                if (changedObject is ProjectMember || changedObject is Page || changedObject is Section) { continue; }
                redone.SaveObjectMemento(changedObject);
                changedObject.RestoreState(kvp.Value);
            }
            foreach (KeyValuePair<IUndoSubject, IMemento> kvp in _mementos)
            {
                IUndoSubject changedObject = kvp.Key;
                if (!(changedObject is Page)) { continue; }
                redone.SaveObjectMemento(changedObject);
                changedObject.RestoreState(kvp.Value);
            }
            foreach (KeyValuePair<IUndoSubject, IMemento> kvp in _mementos)
            {
                IUndoSubject changedObject = kvp.Key;
                if (!(changedObject is Section)) { continue; }
                redone.SaveObjectMemento(changedObject);
                changedObject.RestoreState(kvp.Value);
            }
            foreach (KeyValuePair<IUndoSubject, IMemento> kvp in _mementos)
            {
                IUndoSubject changedObject = kvp.Key;
                if (!(changedObject is ProjectMember)) { continue; }
                redone.SaveObjectMemento(changedObject);
                changedObject.RestoreState(kvp.Value);
            }

            if (Backend.RawUndoDataStore.HasCommittedData(this))
            {
                // Swapping writes the saved images back and keeps the current bytes as the new
                // saved images. Ownership then moves to the new transaction.
                Backend.RawUndoDataStore.SwapImages(this, _project, GetUndoSubjects());
                Backend.RawUndoDataStore.SwapTransaction(this, redone);
            }

            if (_createdMembers != null) {
                foreach (ProjectMember member in _createdMembers) {
                    redone.AddCreatedMember(member);
                    // Toggling Exists turns creation into deletion and back. Commit(true) then
                    // adds or removes each member accordingly.
                    member.Exists = !member.Exists;
                }
            }

            foreach (KeyValuePair<EventHub.SenderTypePair, object> ev in redone._changes)
            {
                if (ev.Value is object[])
                {
                    EventHub.FireEvent(redone, ev.Key.Sender, ev.Key.Type, true, (object[])ev.Value);
                }
                else
                {
                    EventHub.FireEvent(redone, ev.Key.Sender, ev.Key.Type, true, ev.Value);
                }
            }
            EventHub.FireEvent(redone, null, EventHub.EventType.TransactionCommit, false);
            // The true flag makes Commit take only the timestamp and skip stack handling, which is
            // done just below.
            redone.Commit(true);
            Backend.CurrentTransaction = null;
            _disposed = true;

            // Move the undo / redo transaction to the other end of some stack, depending on whether this
            // transaction has been undone or redone.
            if (undone)
            {
                // Undo the changes. Move this transaction to the redo stack and the undone one to the undo stack.
                _project.Backend.RemoveFromGlobalUndoQueue(this);
                foreach (ProjectMember member in _changedMembers.Keys)
                {
                    member.RedoStack.Add(redone);
                    member.UndoStack.Remove(this);
                }
                _project.Backend.AddToGlobalUndoQueue(redone);
            }
            else
            {
                // Redo the changes. Move this transaction to the undo stack and remove the undone transaction
                // from the redo stack.
                _project.Backend.RemoveFromGlobalUndoQueue(this);
                foreach (ProjectMember member in _changedMembers.Keys)
                {
                    member.UndoStack.Add(redone);
                    member.RedoStack.Remove(this);
                }
                _project.Backend.AddToGlobalUndoQueue(redone);
            }

            EventHub.FireEvent(redone, null, EventHub.EventType.TransactionCommit, true);
            redone.ProcessQueue();
        }

        public void ProcessQueue()
        {
            if (_queuedActions == null) { return; }
            // Queued actions run in the order they were queued, and the queue is discarded
            // afterwards. Rollback drops the queue without running it.
            foreach (WaitCallback action in _queuedActions)
            {
                action(null);
            }
            _queuedActions = null;
        }

        /// <summary>
        /// Releases all locks this transaction holds on project members.
        /// </summary>
        public void ReleaseLocks()
        {
            WaitForBackgroundTasks();
            Dictionary<TransactionLock, bool> retained = new Dictionary<TransactionLock, bool>();
            Dictionary<TransactionLock, bool> heldLocks = _heldLocks;
            ThreadSync.Enter(heldLocks);
            try
            {
                foreach (TransactionLock txLock in _heldLocks.Keys)
                {
                    if (txLock.IsWriterLockHeld(this))
                    {
                        retained.Add(txLock, true);
                        txLock.ReleaseWriterLock(this);
                    }
                    else if (txLock.IsReaderLockHeld(this))
                    {
                        txLock.ReleaseReaderLock(this);
                    }
                }
                _heldLocks = retained;
            }
            finally
            {
                ThreadSync.Exit(heldLocks);
            }
        }

        public bool ContainsChanges { get { return _changes.Count > 0; } }

        /// <summary>
        /// Determines whether the transaction is undoing the text.
        /// </summary>
        public bool Undoable
        {
            get { return _undoable; }
            // Once rollback has been disabled, the transaction can no longer be made undoable
            // again.
            set { if (_rollbackPossible) { _undoable = value; } }
        }

        /// <summary>
        /// Determines whether the transaction is undoing the text and if it is top of the undo / redo stack.
        /// </summary>
        public bool CurrentlyUndoable
        {
            get
            {
                if (!_undoable)
                {
                    return false;
                }
                // The transaction counts as currently undoable when it is on top of either stack,
                // that is, when the next undo or the next redo would be this one.
                return TopOfUndoStack || TopOfRedoStack;
            }
        }

        /// <summary>
        /// Saves the state of an IUndoSubject so it can later be restored to it.
        /// </summary>
        /// <param name="changedObject">Object to record state of.</param>
        public void SaveObjectMemento(IUndoSubject changedObject)
        {
            if (!_rollbackPossible)
            {
                return;
            }
            // Only the first state is kept for each object. Later calls leave it unchanged, so
            // rollback returns to the state from before the transaction.
            if (_mementos.ContainsKey(changedObject))
            {
                return;
            }
            IMemento m = changedObject.CreateMemento();
            // A null memento means the object has nothing to restore and is not recorded.
            if (m != null)
            {
                _mementos[changedObject] = m;
            }
        }

        /// <summary>
        /// Deletes the memento previoisly associated with this IUndoSubject.
        /// </summary>
        /// <param name="changedObject">Object to record state of.</param>
        public void ClearObjectMemento(IUndoSubject changedObject)
        {
            if (!_rollbackPossible)
            {
                return;
            }
            _mementos.Remove(changedObject);
        }

        /// <summary>
        /// Sets a new state for the given IUndoSubject.
        /// </summary>
        /// <param name="changedObject">Object to set new state for.</param>
        public void ResetObjectMemento(IUndoSubject changedObject, IMemento memento)
        {
            if (!_rollbackPossible)
            {
                return;
            }
            _mementos[changedObject] = memento;
        }

        /// <summary>
        /// Saves any kind of byte data for the given IUndoSubject.
        /// </summary>
        /// <param name="changedObject">Changed object to save data for.</param>
        /// <param name="blockCode">Chunk code to identify which part of the data to save.</param>
        /// <param name="baseOffset">Physical block offset.</param>
        /// <param name="startOffset">Offset of chunk from base offset.</param>
        /// <param name="length">Chunk length.</param>
        public void SaveRawUndoData(IUndoSubject changedObject, int blockCode, long baseOffset, long startOffset, long length)
        {
            // A negative base offset means nothing is recorded, not even a subject index.
            if (baseOffset < 0)
            {
                return;
            }

            // Zero or negative lengths store nothing. With rollback disabled nothing is recorded
            // at all.
            if (!_rollbackPossible || length <= 0) { return; }
            long endOffset = startOffset + length;

            // Indices are handed out in order of first raw save, starting at 0 and with no gaps.
            // GetUndoSubjects relies on this to place each subject at its index.
            if (!_undoSubjectKeys.ContainsKey(changedObject))
            {
                _undoSubjectKeys[changedObject] = _undoSubjectKeys.Count;
            }
            
            // The key packs the subject's index above the low 8 bits and the block code into them.
            // For example, the third subject recorded (index 2) with block code 5 gives (2 << 8) |
            // 5 = 517. Coverage is tracked per key, so the same offsets under different subjects
            // or block codes never count as overlapping.
            int key = (_undoSubjectKeys[changedObject] << 8) | blockCode;

            // HACK: do not remove this Nullable conversion of CoverageBlock as otherwise the .NET VM 2.0 for x64 would
            // crash with an unloadable program...
            CoverageList.CoverageBlock? overlap = _rawDataCoverage.GetOverlap(key, startOffset, endOffset);
            if (overlap.HasValue)
            {
                // The parts of the requested range not yet covered are split off around the
                // overlap and handled one by one. For example, a request for 100..200 with
                // existing coverage 150..180 pushes (180, 20) and then (100, 50). The left part
                // pops first, and each part is checked again because it may hit other covered
                // blocks.
                Stack<PairOf<long>> remainingToCoverBlocks = new Stack<PairOf<long>>();
                if (overlap.Value.To < endOffset)
                {
                    remainingToCoverBlocks.Push(new PairOf<long>(overlap.Value.To, endOffset - overlap.Value.To));
                }
                if (overlap.Value.From > startOffset)
                {
                    remainingToCoverBlocks.Push(new PairOf<long>(startOffset, overlap.Value.From - startOffset));
                }
                while (remainingToCoverBlocks.Count > 0)
                {
                    PairOf<long> block = remainingToCoverBlocks.Pop();
                    endOffset = block[0] + block[1];
                    overlap = _rawDataCoverage.GetOverlap(key, block[0], endOffset);
                    if (overlap.HasValue)
                    {
                        if (overlap.Value.To < endOffset)
                        {
                            remainingToCoverBlocks.Push(new PairOf<long>(overlap.Value.To, endOffset - overlap.Value.To));
                        }
                        if (overlap.Value.From > block[0])
                        {
                            remainingToCoverBlocks.Push(new PairOf<long>(block[0], overlap.Value.From - block[0]));
                        }
                    }
                    else
                    {
                        // This part has no overlap, so the recursive call reaches the store branch
                        // and saves it. Data for already covered bytes is never saved twice, so
                        // the first saved image, the state before this transaction, is kept.
                        SaveRawUndoData(changedObject, blockCode, baseOffset, block[0], block[1]);
                    }
                }
            }
            else
            {
                // Coverage is added only after the data is stored. A range is therefore marked
                // covered only once its prior bytes are held.
                Backend.RawUndoDataStore.Store(this, key, _project, baseOffset, startOffset, length);
                _rawDataCoverage.AddCoverage(key, startOffset, endOffset);
            }
        }

        public Dictionary<string, int> GetUndoReferenceCountChanges()
        {
            Dictionary<string, int> changes = new Dictionary<string, int>();
            foreach (KeyValuePair<IUndoSubject, IMemento> kvp in _mementos)
            {
                IUndoSubject changedObject = kvp.Key;
                IMemento memento = kvp.Value;
                changedObject.GetUndoReferenceCountChanges(memento, changes);
            }
            return changes;
        }

        public static void AddReferences(Dictionary<string, int> changes, string key, int refChange)
        {
            // Reference count changes accumulate per key. For example, +1 and then -1 leave 0, and
            // the entry stays in the dictionary.
            if (changes.ContainsKey(key))
            {
                changes[key] = changes[key] + refChange;
            }
            else
            {
                changes[key] = refChange;
            }
        }

        private class LabelRedrawRecord
        {
            public RectF Rectangle;
            public int Count;

            public LabelRedrawRecord(RectF rect)
            {
                Rectangle = rect;
                Count = 1;
            }

            public void Add(RectF rect)
            {
                // Each added rectangle is merged into one bounding rectangle and counted. The
                // count includes the first rectangle, so a record built from one rectangle has
                // Count 1.
                Rectangle = Rectangle.CombineL(rect);
                Count++;
            }

            public bool RedrawsGlobally
            {
                get
                {
                    // A record is global either by count (more than LABEL_REDRAW_MAX_OBJECTS
                    // merged rectangles) or by having infinite bounds on all four sides.
                    return this.Count > LABEL_REDRAW_MAX_OBJECTS
                        || (float.IsNegativeInfinity(this.Rectangle.Left) && float.IsPositiveInfinity(this.Rectangle.Right)
                        && float.IsNegativeInfinity(this.Rectangle.Bottom) && float.IsPositiveInfinity(this.Rectangle.Top));
                }
            }
        }
    }
}
