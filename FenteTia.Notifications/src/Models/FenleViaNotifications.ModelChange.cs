/*
 * JSON shape of a model change notification. ChangeType counts from 0, while NotificationMethod
 * starts at 1.
 */
using System;
using System.Collections.Generic;

namespace FenteTia.Notifications.Models {
    public enum ModelChangeType : int {
        Add = 0,

        Delete = 1,

        Change = 2,
    }


    public class ModelChangeNotification {
        public string Model { get; set; }
        public ModelChangeType ChangeType { get; set; }

        public DateTime LastChange { get; set; }

        public List<string[]> Ids { get; set; }
    }
}
