/*
 * Shows a borderless toast in the bottom-right corner of the primary screen and stacks several
 * toasts upward. A static list shared by all instances keeps open toasts oldest first. When a
 * toast loads, it pushes every listed toast up by its own height plus a gap. When it closes, the
 * toasts above it move back down. A click anywhere on the toast closes it, and an application-wide
 * message filter lights the × label while the cursor is over the toast.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Cognex.NetworkServer.Monitor
{
    public partial class Notification : Form
    {
        /// <summary>
        /// Gap in pixels between the toast and the right and bottom edges of the working area.
        /// </summary>
        private const int ScreenPadding = 20;

        /// <summary>
        /// Vertical gap in pixels between stacked toasts.
        /// </summary>
        private const int NotificationPadding = 10;
        private static readonly List<Notification> OpenNotifications = new List<Notification>();

        private bool _isCloseButtonHighlighted;

        private MouseMoveMessageFilter _messageFilter;

        public static IEnumerable<Notification> CurrentNotifications { get => OpenNotifications.AsReadOnly(); }

        public Notification()
        {
            InitializeComponent();
        }

        public string Title
        {
            set
            {
                _lblTitle.Text = value;
            }
        }

        public string Message
        {
            set
            {
                _lblMessage.Text = value;
            }
        }

        public string Tag { get; set; }

        /// <summary>
        /// The message filter sets this on mouse messages. True gives the × label silver text on a
        /// translucent gray background; false restores dim gray on transparent.
        /// </summary>
        public bool IsCloseButtonHighlighted
        {
            get => _isCloseButtonHighlighted;

            set
            {
                _isCloseButtonHighlighted = value;

                if (_isCloseButtonHighlighted)
                {
                    _lblClose.ForeColor = Color.Silver;
                    _lblClose.BackColor = Color.FromArgb(50, Color.DimGray);
                }
                else
                {
                    _lblClose.ForeColor = Color.DimGray;
                    _lblClose.BackColor = Color.Transparent;
                }
            }
        }

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);

            Cursor = Cursors.Hand;

            // The filter is removed again in OnClosed.
            Application.AddMessageFilter(_messageFilter = new MouseMoveMessageFilter { Notification = this });

            // Example: a 1920×1040 working area and a 365×100 toast give a location of (1535,
            // 920).
            Location = new Point(Screen.PrimaryScreen.WorkingArea.Width - (Width + ScreenPadding),
                                 Screen.PrimaryScreen.WorkingArea.Height - (Height + ScreenPadding));

            foreach (var notif in OpenNotifications)
            {
                notif.Top -= Height + NotificationPadding;
            }

            OpenNotifications.Add(this);
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);

            Application.RemoveMessageFilter(_messageFilter);

            // The list is oldest first, so only the toasts before this one sit above it. They move
            // down by this toast's height plus the gap to fill the hole, and the loop stops on
            // reaching this one.
            foreach (var notif in OpenNotifications)
            {
                try
                {
                    if (notif == this)
                    {
                        break;
                    }

                    if (notif != null && !notif.IsDisposed)
                    {
                        notif.Top += Height + NotificationPadding;
                    }
                }
                catch (System.Exception)
                {
                }
            }

            OpenNotifications.Remove(this);
        }

        /// <summary>
        /// Every control of the toast and the form itself use this handler, so a click anywhere,
        /// including on ×, closes the toast.
        /// </summary>
        private void OnClick(object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Highlights × whenever the cursor is within the toast's screen bounds. It returns false
        /// so every message still reaches its control.
        /// </summary>
        internal class MouseMoveMessageFilter : IMessageFilter
        {
            public Notification Notification { get; set; }

            public bool PreFilterMessage(ref Message m)
            {
                switch (m.Msg)
                {
                    // Mouse movement and mouse leave, in the client and non-client areas.
                    case 512:
                    case 675:
                    case 160:
                    case 674:

                        if (this.Notification.Bounds.Contains(Cursor.Position))
                        {
                            this.Notification.IsCloseButtonHighlighted = true;
                        }
                        else
                        {
                            this.Notification.IsCloseButtonHighlighted = false;
                        }
                        break;
                }

                return false;
            }
        }
    }
}
