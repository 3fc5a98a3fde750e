/*
 * Bundles a title, option strings and a two-argument callback together.
 */
using System;

namespace LanvaVel.Services
{
    class ActionMessage
    {
        public string Title { get; set; }
        public string[] Options { get; set; }
        public Action<string, object> CallbackAction { get; set; }

    }
}
