/*
 * Carries an authorisation status to event handlers; the status is set once in the constructor and
 * is read-only afterwards.
 */
using System;
using Pelnetix.Controllers;
using Pelnetix.Models;
using Pelnetix.Services;

namespace Pelnetix
{
    public class AuthorisationStatusEventArgs : EventArgs
    {
        public AuthorisationStatusEventArgs(AuthorisationStatus authorisationStatus)
        {
            this.AuthorisationStatus = authorisationStatus;
        }

        public AuthorisationStatus AuthorisationStatus { get; private set; }
    }
}
