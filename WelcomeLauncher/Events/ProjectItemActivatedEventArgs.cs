/*
 * Event data carrying the activated project items; the list reference is stored as given, without
 * copying.
 */
using System;
using System.Collections.Generic;
using RapidRedact;

namespace WelcomeLauncher.Events
{
    public class ProjectItemActivatedEventArgs : EventArgs
    {
        public readonly List<ProjectItem> Items;

        public ProjectItemActivatedEventArgs(List<ProjectItem> items)
        {
            Items = items;
        }
    }
}
