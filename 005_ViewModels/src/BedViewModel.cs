/*
 * Pairs a BED record with its name, list position and the WPF visual that draws it.
 */
using System;
using System.Windows.Media;

using Models;
using Utility;

namespace ViewModels {
    public class BedViewModel {
        #region Members
        public int Index { get; set; }
        public string Name { get; set; }

        public BEDModel BedModel { get; set; }
        public DrawingVisual Visual { get; set; }
        #endregion

    }
}
