/*
 * Loads an xmap for the multi-anchor view, narrows its match groups to the chosen anchor,
 * reference ids, confidence and coordinate window, then builds the layout and background visual in
 * the anchor-query-anchor arrangement.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Models;
using Utility;

namespace ViewModels {
    public class XmapperVerticesMultiAnchorsFactory: XmapperVerticesFactory {
        
        #region Methods
        /// <summary>
        /// Stores the anchor first because the load step filters by SelectedAnchorMapId.
        /// </summary>
        public override bool ProcessXmap1(string _xmap1, int anchorId, bool singleQryTrack, ReloadXmap1 reLoadXmap1) {
            SelectedAnchorMapId = anchorId;
            return LoadViewModelAndBackgroundVisualLayout1(_xmap1, reLoadXmap1);
        }        

        private bool LoadViewModelAndBackgroundVisualLayout1(string xmapFile, ReloadXmap1 reLoadXmap1) {

            string errorMessage;

            // The file is read only when nothing is loaded yet or a reload is asked for with a
            // file; otherwise the loaded xmap is filtered again. A "No matches found" error
            // returns true, and other errors carry on.
            if (xmapperVerticesModel.Xmap == null || (xmapFile != null && reLoadXmap1 == ReloadXmap1.True)) {
                errorMessage = xmapperVerticesModel.LoadBedCMapXMap(xmapFile);
                if (!string.IsNullOrEmpty(errorMessage) && errorMessage.Contains("No matches found")) {
                    return true;
                }
            }

            // Cleared first so repeated calls replace the previous selection rather than add to
            // it.
            xmapperVerticesModel.Xmap.MatchGroups.Clear();
            // With no explicit anchor list, every distinct reference id in the unfiltered set is
            // kept.
            List<long> refIdsToLoad = xmapperVerticesModel.MultiAnchorsRefIds;
            if (refIdsToLoad == null)
                refIdsToLoad = xmapperVerticesModel.Xmap.UnFilteredMatchGroups.Select(mg => mg.RefMapId).Distinct().ToList();
            var filteredMatchGroups = xmapperVerticesModel.FilterMatchgroups(
                xmapperVerticesModel.Xmap.UnFilteredMatchGroups,
                Confidence,
                SelectedAnchorMapId,
                refIdsToLoad,
                AnchorStartCoord,
                AnchorEndCoord
                );
            // Clones go into MatchGroups, while UnFilteredMatchGroups keeps its items for the next
            // filter.
            foreach (var mg in filteredMatchGroups) {
                xmapperVerticesModel.Xmap.MatchGroups.Add((MatchGroup)mg.Clone());
            }

            // Layout, helper collections and background run in this order after MatchGroups is
            // filled; returning false means the view was built.
            xmapperVerticesModel.InitLayout(
                Width,
                Height,
                VerticalMapMargin,
                HorizontalRefMapMargin,
                HorizontalQryMapMargin,
                FontSize,
                PenSize,
                TextXScale,
                TextYScale,
                MinFPFNSpacing,
                ShowAllQueryLabels,
                ShowVerticalLayout);


            xmapperVerticesModel.InitHelperCollections();
            xmapperVerticesModel.SetBackgroundVisual1(MultiTrackLayout.AnchorQueryAnchor);

            return false;
        }
        #endregion
    }
}
