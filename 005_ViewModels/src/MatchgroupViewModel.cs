/*
 * Pairs a match group with its list index, selection state and drawing visual.
 */
using System;
using System.Windows.Media;
using Models;

namespace ViewModels {
    public class MatchgroupViewModel {
        public int Index { get; set; }
        public MatchGroup Matchgroup { get; set; }
        public bool Selected { get; set; }
        public DrawingVisual Visual { get; set; }
    }
}
