/*
 * Carries a link string and a flag telling handlers whether it is a URL.
 */
using System;

namespace Pelnetix
{
    public class LinkEventArgs : EventArgs
    {
        public bool IsURL;
        public string Link;

        public LinkEventArgs(string Link, bool IsURL)
        {
            this.IsURL = IsURL;
            this.Link = Link;
        }
    }
}
