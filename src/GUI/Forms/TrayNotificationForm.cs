using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace ValvoZa.DW.GUI.Forms
{
    /// <summary>
    /// A toaster: a borderless, topmost window at the bottom right of the screen showing one HTML
    /// page, which calls ButtonClicked through window.external.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class TrayNotificationForm : Form
    {
        private readonly WebBrowser _webBrowser;
        private const int FadeStep = 20;

        private readonly Timer _fadeTimer = new Timer { Interval = FadeStep };
        private readonly Stopwatch _fadeClock = new Stopwatch();

        /// <summary>
        /// Milliseconds of each phase, counted from the start of the fade-in.
        /// </summary>
        private long _timeToShow;
        private long _timeToStay;
        private long _timeToHide;

        public event Action OnPageLoad;
        public event Action<int, string> ButtonClickedEvent;

        public TrayNotificationForm(string page, int width, int height)
        {
            FormBorderStyle = FormBorderStyle.None;
            TopMost = true;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Size = new Size(width, height);

            _webBrowser = new WebBrowser
            {
                Dock = DockStyle.Fill,
                ScrollBarsEnabled = false,
                IsWebBrowserContextMenuEnabled = false,
                WebBrowserShortcutsEnabled = false,
                ScriptErrorsSuppressed = true,
                ObjectForScripting = this
            };
            _webBrowser.DocumentCompleted += (sender, e) =>
            {
                if (OnPageLoad != null)
                    OnPageLoad();
            };
            Controls.Add(_webBrowser);

            _fadeTimer.Tick += OnFadeTick;
            _webBrowser.Navigate(new Uri(page));
        }

        /// <summary>
        /// Called by the page; button is the index of the page's button.
        /// </summary>
        public void ButtonClicked(int button, string jsonData)
        {
            if (ButtonClickedEvent != null)
                ButtonClickedEvent(button, jsonData);
        }

        public void InvokeObjectMethodOnDomain(string domain, string objectName, string method, string json)
        {
            _webBrowser.Document.InvokeScript("callObjectMethodOnDomain", new object[] { domain, objectName, method, json });
        }

        /// <summary>
        /// Fades in over timeToShow ms, stays timeToStay ms, then fades out over timeToHide ms.
        /// </summary>
        public void Show(int timeToShow, int timeToStay, int timeToHide)
        {
            _timeToShow = timeToShow;
            _timeToStay = timeToStay;
            _timeToHide = timeToHide;

            Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
            Location = new Point(workingArea.Right - Width, workingArea.Bottom - Height);
            Opacity = 0;
            Show();

            _fadeClock.Restart();
            _fadeTimer.Interval = FadeStep;
            _fadeTimer.Start();
        }

        /// <summary>
        /// With animate the toaster fades out over its hide time; without, it goes at once.
        /// </summary>
        public void Hide(bool animate)
        {
            if (animate && Visible)
            {
                // Moves the clock to the start of the fade-out.
                _timeToShow = 0;
                _timeToStay = 0;
                _fadeClock.Restart();
                _fadeTimer.Start();
            }
            else
            {
                _fadeTimer.Stop();
                Hide();
            }
        }

        private void OnFadeTick(object sender, EventArgs e)
        {
            long elapsed = _fadeClock.ElapsedMilliseconds;

            if (elapsed < _timeToShow)
            {
                Opacity = (double)elapsed / _timeToShow;
            }
            else if (elapsed < _timeToShow + _timeToStay)
            {
                // Sleeps through the stay and wakes for the fade-out.
                Opacity = 1;
                _fadeTimer.Interval = (int)Math.Min(_timeToShow + _timeToStay - elapsed, int.MaxValue);
            }
            else if (elapsed < _timeToShow + _timeToStay + _timeToHide)
            {
                _fadeTimer.Interval = FadeStep;
                Opacity = 1 - (double)(elapsed - _timeToShow - _timeToStay) / _timeToHide;
            }
            else
            {
                Hide(false);
            }
        }
    }
}
