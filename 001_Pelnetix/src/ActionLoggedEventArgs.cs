/*
 * Carries the list of user reflections handed to ReflectionsAdded listeners when reflections are
 * logged.
 */
using System;
using System.Collections.Generic;
using Pelnetix.Models;
using Pelnetix.Views;

namespace Pelnetix
{
    public class ActionLoggedEventArgs : EventArgs
    {
        public List<UserReflection> Reflections;

        public ActionLoggedEventArgs(List<UserReflection> Reflections)
        {
            this.Reflections = Reflections;
        }
    }
}
