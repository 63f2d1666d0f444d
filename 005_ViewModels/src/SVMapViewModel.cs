/*
 * Pairs an SVModel record with its name, list position and the WPF visual that draws it.
 */
using System;
using System.Windows.Media;

using Models;
using Utility;

namespace ViewModels {
    public class SVMapViewModel {
        #region Members
        public int Index { get; set; }
        public string Name { get; set; }

        public SVModel SVModel { get; set; }
        public DrawingVisual Visual { get; set; }
        #endregion

    }
}
