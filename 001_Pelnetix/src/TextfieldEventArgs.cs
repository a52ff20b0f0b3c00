/*
 * Carries the text of a text field to event handlers.
 */
using System;
using Pelnetix.Models;
using Pelnetix.Views;

namespace Pelnetix
{

    public class TextfieldEventArgs : EventArgs
    {
        public string Text;

        public TextfieldEventArgs(string Text)
        {
            this.Text = Text;
        }
    }
}
