/*
 * Makes recovery saves of the open project while the auto-save setting is on. A single lazily
 * created instance listens for setting changes and starts or stops a Windows Forms timer when
 * auto-save flips. Every 30 seconds the tick checks how long the project has gone without a
 * recoverable save, and it saves once that exceeds the configured minutes.
 */
using System;
using System.Windows.Forms;
using static SymeLor.GeoMarketing.Api.Settings;

namespace SymeLor.GeoMarketing.Gui
{
    internal class AutoSaveManager
    {
        /// <summary>
        /// instance
        /// </summary>
        static AutoSaveManager _Instance;

        public static AutoSaveManager Instance
        {
            get
            {
                // The instance is created on first access, and only then is the setting-change
                // handler subscribed; Start must still be called to begin timing.
                if (_Instance == null)
                {
                    _Instance = new AutoSaveManager();
                }

                return _Instance;
            }
        }

        /// <summary>
        /// save interval
        /// </summary>
        private int SAVETIMER_INTERVAL = 30000;

        /// <summary>
        /// save timer
        /// </summary>
        private Timer _SaveTimer = new Timer();

        /// <summary>
        /// consruc internal
        /// </summary>
        private AutoSaveManager()
        {
            GuiManager.RegioApplication.SettingChanged += new Api.SettingChangedHandler(RegioApplication_SettingChanged);
        }

        internal void Start()
        {
            if (!GuiComponentAccessor.Instance.RegioApplication.Settings.AutoSave)
            {
                return;
            }

            // Keeps Tick from being attached twice, so each start/stop cycle has one handler and
            // one check per tick.
            if (_SaveTimer.Enabled)
            {
                return;
            }

            _SaveTimer.Tick += new EventHandler(Handle_SaveTimer_Tick);
            _SaveTimer.Interval = SAVETIMER_INTERVAL;
            _SaveTimer.Start();
        }

        /// <summary>
        /// stop
        /// </summary>
        internal void Stop()
        {
            if (!_SaveTimer.Enabled)
            {
                return;
            }

            _SaveTimer.Stop();
            // A new delegate for the same instance method compares equal, so this removes the
            // handler attached in Start.
            _SaveTimer.Tick -= new EventHandler(Handle_SaveTimer_Tick);
        }

        private void RegioApplication_SettingChanged(SettingType st, object OldValue, object NewValue)
        {
            if (st == SettingType.AutoSave)
            {
                if ((bool)NewValue)
                {
                    this.Start();
                }
                else
                {
                    this.Stop();
                }

            }
        }

        private void Handle_SaveTimer_Tick(object sender, EventArgs e)
        {
            Api.Project P = GuiComponentAccessor.Instance.RegioApplication.Project;

            if (P != null)
            {
                TimeSpan Tunrec = P.GetUnrecoverableTime();
                TimeSpan Trec = new TimeSpan(0, GuiManager.RegioApplication.Settings.AutoSaveMinutes, 0);

                // For example, with AutoSaveMinutes at 5, six unrecoverable minutes trigger a save
                // and four do not.
                if (Tunrec > Trec)
                {
                    P.AutoSaveForRecovery();
                }
            }
        }
    }
}
