/*
 * Wraps an XMap and derives reference map id lists from its match groups. Anchors come from the
 * unfiltered groups and stay fixed until SetImmutableRefIds runs again. The filtered lists are
 * re-read from MatchGroups on every get.
 */
using Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Utility;

namespace ViewModels
{
    public class XmapViewModel
    {
        private XMap Xmap;

        public XmapViewModel(XMap xmap)
        {
            Xmap = xmap;
            SetImmutableRefIds();
        }

        private ObservableCollection<AnchorViewModel> immutableRefVMs = new ObservableCollection<AnchorViewModel>();
        public void SetImmutableRefIds()
        {
            immutableRefVMs.Clear();
            int index = 1;
            // Example: RefMapIds 5,0,3,5 give [5,0,3]; zero is skipped, so 5 and 3 get indexes 1
            // and 2.
            var distinctImmutableRefIds = Xmap.UnFilteredMatchGroups.Select(mg => mg.RefMapId).Distinct().ToList();
            foreach (var refId in distinctImmutableRefIds.Where(r => r != 0))
            {
                immutableRefVMs.Add(new AnchorViewModel {Index = index++, Selected = true, RefId = refId});
            }
        }
        public List<long> ImmutableRefIds
        {
            get
            {
                // Zero is never stored as an anchor, so prepending it here makes it appear exactly
                // once.
                var list = new List<long> { 0 };
                list.AddRange(immutableRefVMs.Select(i => i.RefId).ToList());
                return list;
            }
        }

        public List<long> ImmutableOrderedRefIds
        {
            get { return ImmutableRefIds.OrderBy(id => id).ToList(); }
        }

        public List<long> RefIdsFilteredByMatchgroups
        {
            // Keeps a zero id if present, in first-seen order.
            get { return Xmap.MatchGroups.Select(mg => mg.RefMapId).Distinct().ToList(); }
        }

        public List<long> OrderedRefIdsFilteredByMatchgroups
        {
            get
            {
                var list = new List<long> { 0 };
                // As in the immutable list, zero is stripped, so it appears once.
                list.AddRange(RefIdsFilteredByMatchgroups.Where(r => r != 0).OrderBy(r => r).ToList());
                return list;
            }
        }

    }

    /// <summary>
    /// Eight ints for two edge pairs and four quad values.
    /// </summary>
    public struct InversionLabelIds
    {
        public int Edge1Ref;
        public int Edge1Qry;
        public int QuadRef1;
        public int QuadRef2;
        public int QuadQry1;
        public int QuadQry2;
        public int Edge2Ref;
        public int Edge2Qry;
    }
}
