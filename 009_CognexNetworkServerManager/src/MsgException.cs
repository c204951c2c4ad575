using System;
using System.Windows.Forms;

namespace Cognex.NetworkServer.Manager
{
    /// <summary>
    /// An error that carries the message box it is shown in.
    /// </summary>
    public class MsgException : Exception
    {
        public MsgException(string message, string caption, MessageBoxButtons buttonOptions, MessageBoxIcon icon)
            : base(message)
        {
            Caption = caption;
            ButtonOptions = buttonOptions;
            Icon = icon;
        }

        public string Caption { get; private set; }

        public MessageBoxButtons ButtonOptions { get; private set; }

        public MessageBoxIcon Icon { get; private set; }
    }
}
