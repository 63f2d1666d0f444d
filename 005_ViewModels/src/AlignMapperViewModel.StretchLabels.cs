/*
 * Rebuilds a query map's label layout so that each alignment group's matched labels take on the
 * spacing of their reference partners, and every other label is carried along proportionally. For
 * each query map id, the groups' label lists and matched positions are snapshotted first. Later
 * passes need those pre-stretch coordinates both to compute fractions and to find labels by their
 * old position. A forward pass places "+" groups and a backward pass places "-" groups, each
 * chaining a group's start off its neighbour's new end plus the reference gap. Two more passes
 * spread the labels lying between groups. A final step sets the new map length past the outermost
 * group and gives originally unmatched labels a channel type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Models;

namespace ViewModels
{
    public partial class AlignMapperViewModel
    {
        /// <summary>
        /// Each key is a query map id in QryCMap.MapsDictionary, and its list is treated as ordered
        /// along the map, since the groups at index i-1 and i+1 serve as anchors. MatchGroup
        /// positions, Match and MatchPosition entries, and the map's MutableLabels, Length and
        /// ImmutableLength are all changed in place.
        /// </summary>
        protected void StretchLabels(Dictionary<long, List<MatchGroup>> sameQryMatchgroups)
        {
            foreach (var qMapId in sameQryMatchgroups.Keys)
            {
                var qryMap = QryCMap.MapsDictionary[qMapId];
                // ImmutableLength keeps the pre-stretch length; originalQryLength below is the
                // local copy used when scaling the tail at the end.
                qryMap.ImmutableLength = qryMap.Length;
                var originalQryLength = qryMap.Length;
                // QryMinSpace has two uses: first as the upper original anchor for in-group
                // scaling, then as a running total that becomes the new map length. RelPosOffset
                // is the lower original anchor.
                var QryMinSpace = qryMap.Length;
                var RelPosOffset = 0.0;
                var originalQryMatchLabels = new Dictionary<int, List<Label>>();
                var originalQryMatchMutableLabels = new Dictionary<int, List<Label>>();
                var originalMatchedQryLabelPositions = new Dictionary<int, List<double>>();
                var originalQryBetweenMatchLabels = new Dictionary<int, List<Label>>();
                var originalQryBetweenMatchMutableLabels = new Dictionary<int, List<double>>();
                var matchedLabels = new List<Label>();
                var unmatchedLabels = new List<Label>();

                for (var i = 0; i < sameQryMatchgroups[qMapId].Count; i++)
                {
                    var mg = sameQryMatchgroups[qMapId][i];

                    // Every group index gets a copy of the whole map's ImmutableLabels list, not
                    // only that group's labels, so the filters below restrict by position.
                    originalQryMatchLabels.Add(i, qryMap.ImmutableLabels.ToList());
                    originalQryMatchMutableLabels.Add(i, originalQryMatchLabels[i].Where(l => l.MatchType == "M").ToList());
                    // Original query positions of this group's matches, in match order, read
                    // before any position is rewritten; these are the anchors for all proportional
                    // scaling.
                    originalMatchedQryLabelPositions.Add(i, mg.Matches.Select(ma => ma.QryLabelPosition).ToList());
                    matchedLabels.AddRange(qryMap.ImmutableLabels.Where(l => l.MatchType == "M"));

                    // Labels strictly between this group and the next are recorded only for groups
                    // that have a successor. For "+" the gap runs from this group's end to the
                    // next group's start; for "-" it runs from the next group's end to this
                    // group's start. Other orientations add no entry.
                    if (i + 1 < sameQryMatchgroups[qMapId].Count)
                        switch (mg.Orientation)
                        {
                            case "+":
                                originalQryBetweenMatchLabels.Add(i, originalQryMatchLabels[i].Where(l => l.RelPosition > mg.QryEndPos && l.RelPosition < sameQryMatchgroups[qMapId][i+1].QryStartPos).ToList());
                                originalQryBetweenMatchMutableLabels.Add(i, originalQryBetweenMatchLabels[i].Where(l => l.MatchType == "N").Select(l => l.RelPosition).ToList());
                                break;
                            case "-":
                                originalQryBetweenMatchLabels.Add(i, originalQryMatchLabels[i].Where(l => l.RelPosition > sameQryMatchgroups[qMapId][i + 1].QryEndPos && l.RelPosition < mg.QryStartPos).ToList());
                                originalQryBetweenMatchMutableLabels.Add(i, originalQryBetweenMatchLabels[i].Where(l => l.MatchType == "N").Select(l => l.RelPosition).ToList());
                                break;
                        }
                }


                // Originally unmatched labels, given a channel type at the end.
                unmatchedLabels = qryMap.ImmutableLabels.Where(l => l.MatchType == "N").ToList();

                // Forward pass: only "+" groups are placed here, each relative to the group before
                // it.
                for (var img = 0; img < sameQryMatchgroups[qMapId].Count; img++)
                {
                    var mg = sameQryMatchgroups[qMapId][img];

                    switch (mg.Orientation)
                    {
                        case "+":
                            
                            // The first group keeps its start; any later group starts at the
                            // previous group's new end plus the reference gap. For example,
                            // previous QryEndPos 500, previous RefEndPos 800 and this RefStartPos
                            // 900 give a start of 600. The previous group is read whatever its
                            // orientation.
                            mg.QryStartPos = img == 0 ? mg.QryStartPos : sameQryMatchgroups[qMapId][img - 1].QryEndPos + (mg.RefStartPos - sameQryMatchgroups[qMapId][img - 1].RefEndPos);

                            mg.Matches[0].QryLabelPosition = mg.QryStartPos;

                            mg.MatchPositions[0].QryPosition = mg.QryStartPos;

                            // The group's first matched query label is moved to the new start
                            // and marked matched.
                            qryMap.MutableLabels.FirstOrDefault(l => l.LabelId == mg.Matches[0].QryLabelId).RelPosition = mg.QryStartPos;

                            qryMap.MutableLabels.FirstOrDefault(l => l.LabelId == mg.Matches[0].QryLabelId).MatchType = "M";

                            for (var m = 1; m < mg.Matches.Count; m++)
                            {
                                // Each match keeps its reference spacing: with reference labels at
                                // 1000 and 1300 and the predecessor now at 600, this match goes to
                                // 900.
                                mg.Matches[m].QryLabelPosition = mg.Matches[m - 1].QryLabelPosition + (mg.Matches[m].RefLabelPosition - mg.Matches[m-1].RefLabelPosition);

                                mg.MatchPositions[m].QryPosition = mg.Matches[m].QryLabelPosition;

                                var matchedRefLb = qryMap.MutableLabels.FirstOrDefault(l => l.LabelId == mg.Matches[m].QryLabelId);

                                matchedRefLb.RelPosition = mg.Matches[m].QryLabelPosition;
                                matchedRefLb.MatchType = "M";

                                // Unmatched labels lying strictly between the two matches'
                                // original positions are scaled into the new interval.
                                var NQryLabels = originalQryMatchLabels[img].Where(l => l.RelPosition > originalMatchedQryLabelPositions[img][m - 1] && l.RelPosition < originalMatchedQryLabelPositions[img][m] && l.MatchType == "N").ToList();

                                RelPosOffset = originalMatchedQryLabelPositions[img][m - 1];

                                QryMinSpace = originalMatchedQryLabelPositions[img][m];

                                foreach (var uLb in NQryLabels)
                                {
                                    // Fraction along the original interval: with originals 100 and
                                    // 200, a label at 150 gives s 0.5; new match positions 600 and
                                    // 900 then place it at 750.
                                    var s = (uLb.RelPosition - RelPosOffset) / (QryMinSpace - RelPosOffset);

                                    // The lookup compares doubles exactly against the label's
                                    // original position, so the label must still sit there in
                                    // MutableLabels.
                                    var QryLb = qryMap.MutableLabels.FirstOrDefault(l => l.MapId == uLb.MapId && l.RelPosition == uLb.RelPosition);

                                    QryLb.RelPosition = mg.Matches[m - 1].QryLabelPosition + (s * (mg.Matches[m].QryLabelPosition - mg.Matches[m - 1].QryLabelPosition));

                                    // A label on the channel equal to RefCMap.ChannelCount becomes
                                    // "I"; any other becomes "C" followed by its channel number.
                                    QryLb.MatchType  = uLb.Channel == RefCMap.ChannelCount ? "I" : "C" + uLb.Channel;
                                }
                            }

                            // The group's new end is its last match position, which the next group
                            // chains from.
                            mg.QryEndPos = mg.Matches.LastOrDefault().QryLabelPosition; 
                            
                            break;
                    }
                }

                // Backward pass: "-" groups are placed from the last group toward the first, each
                // chained off the group after it, with the last match anchored at QryStartPos.
                for (var img = sameQryMatchgroups[qMapId].Count - 1; img >= 0; img--)
                {
                    var mg = sameQryMatchgroups[qMapId][img];
                    switch (mg.Orientation)
                    {
                        case "-":
                            if (img == sameQryMatchgroups[qMapId].Count - 1 || img + 1 <= sameQryMatchgroups[qMapId].Count - 1)
                            {
                                // The last group keeps its start; any other group uses the
                                // following group's new end plus this RefStartPos minus that
                                // group's RefEndPos.
                                mg.QryStartPos = img == sameQryMatchgroups[qMapId].Count - 1 ? mg.QryStartPos : sameQryMatchgroups[qMapId][img + 1].QryEndPos + (mg.RefStartPos - sameQryMatchgroups[qMapId][img + 1].RefEndPos);

                                mg.Matches.LastOrDefault().QryLabelPosition = mg.QryStartPos; 

                                mg.MatchPositions.LastOrDefault().QryPosition = mg.QryStartPos;

                                qryMap.MutableLabels.FirstOrDefault(l => l.LabelId == mg.Matches.Last().QryLabelId).RelPosition = mg.QryStartPos;

                                qryMap.MutableLabels.FirstOrDefault(l => l.LabelId == mg.Matches.Last().QryLabelId).MatchType = "M";

                                for (var m = mg.Matches.Count - 2; m >= 0; m--)
                                {
                                    // With the successor at 400 and RefLabelPosition 2000 for m+1
                                    // and 1800 for m, match m goes to 400 + 200 = 600.
                                    mg.Matches[m].QryLabelPosition = mg.Matches[m+1].QryLabelPosition + (mg.Matches[m+1].RefLabelPosition - mg.Matches[m].RefLabelPosition);

                                    mg.MatchPositions[m].QryPosition = mg.Matches[m].QryLabelPosition;

                                    var matchedRefLb = qryMap.MutableLabels.FirstOrDefault(l => l.LabelId == mg.Matches[m].QryLabelId);

                                
                                    matchedRefLb.RelPosition = mg.Matches[m].QryLabelPosition;
                                    matchedRefLb.MatchType = "M";

                                    // Unmatched labels between the original positions of m+1 and
                                    // m; the filter takes the m+1 position as the lower bound.
                                    var NQryLabels = originalQryMatchLabels[img].Where(l => l.RelPosition > originalMatchedQryLabelPositions[img][m + 1] && l.RelPosition < originalMatchedQryLabelPositions[img][m] && l.MatchType == "N").ToList();

                                    RelPosOffset = originalMatchedQryLabelPositions[img][m+1];

                                    QryMinSpace = originalMatchedQryLabelPositions[img][m];

                                    foreach (var uLb in NQryLabels)
                                    {
                                        // Same fraction as in the forward pass, measured from the
                                        // m+1 anchor.
                                        var s = (uLb.RelPosition - RelPosOffset) / (QryMinSpace - RelPosOffset);


                                        var QryLb = qryMap.MutableLabels.FirstOrDefault(l => l.MapId == uLb.MapId && l.RelPosition == uLb.RelPosition);


                                        QryLb.RelPosition = mg.Matches[m+1].QryLabelPosition + (s * (mg.Matches[m].QryLabelPosition - mg.Matches[m+1].QryLabelPosition));

                                        // Here the channel is read from the mutable label rather
                                        // than from the snapshot label.
                                        QryLb.MatchType = QryLb.Channel == RefCMap.ChannelCount ? "I" : "C" + QryLb.Channel;
                                    }
                                }

                                // The group's end becomes its first match position.
                                mg.QryEndPos = mg.Matches.FirstOrDefault().QryLabelPosition;

                            }
                            break;
                    }
                }

                // Third pass, "+" groups only. When group 0 is "+", QryMinSpace restarts at its
                // original first matched position, then adds each group's span and each gap. For
                // example, 50, span 200, gap 100 and span 150 total 500.
                for (var i = 0; i < sameQryMatchgroups[qMapId].Count; i++)
                {
                    var mg = sameQryMatchgroups[qMapId][i];
                    switch (mg.Orientation)
                    {
                        case "+":
                            if (i == 0)
                                QryMinSpace = originalMatchedQryLabelPositions[0].FirstOrDefault();

                            QryMinSpace += mg.QryEndPos - mg.QryStartPos;

                            if (i < sameQryMatchgroups[qMapId].Count - 1)
                            {
                                QryMinSpace += sameQryMatchgroups[qMapId][i + 1].QryStartPos - sameQryMatchgroups[qMapId][i].QryEndPos;

                                // Labels between this group and the next, of any match type,
                                // including matched ones.
                                var NQryLabels = originalQryBetweenMatchLabels.ContainsKey(i) ? originalQryBetweenMatchLabels[i] : null;

                                foreach (var uLb in NQryLabels)
                                {
                                    // Fraction between this group's original last matched position
                                    // and the next group's original first. The label is placed at
                                    // the same fraction of the new gap from QryEndPos to the next
                                    // group's QryStartPos.
                                    var s = (uLb.RelPosition - originalMatchedQryLabelPositions[i].LastOrDefault()) / (originalMatchedQryLabelPositions[i+1].FirstOrDefault() - originalMatchedQryLabelPositions[i].LastOrDefault());

                                    var QryLb = qryMap.MutableLabels.FirstOrDefault(l => l.MapId == uLb.MapId && l.RelPosition == uLb.RelPosition);

                                    QryLb.RelPosition = mg.QryEndPos + (s * (sameQryMatchgroups[qMapId][i + 1].QryStartPos - mg.QryEndPos));
                                }
                            }

                            break;
                        default:
                            break;
                    }
                }

                // Fourth pass, "-" groups only, running from the last group to the first and
                // mirroring the third pass with neighbours at i-1.
                for (var i = sameQryMatchgroups[qMapId].Count - 1; i >= 0; i--)
                {
                    var mg = sameQryMatchgroups[qMapId][i];
                    switch (mg.Orientation)
                    {
                        case "-":
                            if (i == sameQryMatchgroups[qMapId].Count - 1)
                            {
                                // For the last group the total restarts from the final value in
                                // the entry enumerated last in the dictionary of original match
                                // positions.
                                var prevEndLbPos = originalMatchedQryLabelPositions.LastOrDefault();

                                QryMinSpace = prevEndLbPos.Value.LastOrDefault(); 
                            }
                            QryMinSpace += mg.QryEndPos - mg.QryStartPos;

                            if (i > 0)
                            {
                                QryMinSpace += sameQryMatchgroups[qMapId][i - 1].QryStartPos - sameQryMatchgroups[qMapId][i].QryEndPos;

                                // Gap labels between groups i-1 and i were stored under key i-1; a
                                // missing key is skipped.
                                var NQryLabels = originalQryBetweenMatchLabels.ContainsKey(i - 1) ? originalQryBetweenMatchLabels[i - 1] : null;

                                if(NQryLabels != null)
                                {
                                    foreach (var uLb in NQryLabels)
                                    {

                                        // Fraction from group i's original first matched position
                                        // toward group i-1's original last, mapped into the new
                                        // gap from group i's QryEndPos to group i-1's QryStartPos.
                                        var s = (uLb.RelPosition - originalMatchedQryLabelPositions[i].FirstOrDefault()) / (originalMatchedQryLabelPositions[i - 1].LastOrDefault() - originalMatchedQryLabelPositions[i].FirstOrDefault());

                                        var QryLb = qryMap.MutableLabels.FirstOrDefault(l => l.MapId == uLb.MapId && l.RelPosition == uLb.RelPosition);

                                        QryLb.RelPosition = sameQryMatchgroups[qMapId][i].QryEndPos + (s * (sameQryMatchgroups[qMapId][i - 1].QryStartPos - sameQryMatchgroups[qMapId][i].QryEndPos));
                                    }
                                }
                            }
                            break;
                    }
                }

                // When the first group is "+", the region after the last group's original end
                // keeps its original length. For example, original length 1000 and original end
                // 900 add 100 to QryMinSpace, and that total becomes the new Length.
                if (sameQryMatchgroups[qMapId].FirstOrDefault().Orientation == "+")
                {
                    var originalLastMatchgroupQryEndPosition = originalMatchedQryLabelPositions.LastOrDefault().Value.LastOrDefault();
                    
                    QryMinSpace += originalQryLength - originalLastMatchgroupQryEndPosition;

                    qryMap.Length = QryMinSpace;
                    
                    var lastRefLabels = new List<Label>();

                    // Labels past the original end are taken from the last snapshot entry, which
                    // holds the whole map, and are then rescaled into the new tail.
                    lastRefLabels.AddRange(originalQryMatchLabels.LastOrDefault().Value.Where(l => l.RelPosition > originalLastMatchgroupQryEndPosition).ToList());

                    var lastMatchgroupQryEndPosition = sameQryMatchgroups[qMapId].LastOrDefault().QryEndPos;

                    foreach (var elb in lastRefLabels)
                    {
                        // With original end 900 and length 1000, a label at 950 gives s 0.5; a new
                        // end of 1200 and Length of 1300 then put it at 1250.
                        var s = (elb.RelPosition - originalLastMatchgroupQryEndPosition) / (originalQryLength - originalLastMatchgroupQryEndPosition);

                        // This lookup matches on RelPosition alone, without MapId.
                        qryMap.MutableLabels.FirstOrDefault(l => l.RelPosition == elb.RelPosition).RelPosition = lastMatchgroupQryEndPosition + (s * (qryMap.Length - lastMatchgroupQryEndPosition));
                    }
                }

                // When the last group is "-", the same tail step uses group 0's original first
                // matched position and its new QryEndPos. If the first group is also "+", both
                // steps run, and each adds to QryMinSpace before setting Length.
                if (sameQryMatchgroups[qMapId].LastOrDefault().Orientation == "-")
                {
                    var originalFirstMatchgroupQryEndPosition = originalMatchedQryLabelPositions[0].FirstOrDefault();

                    QryMinSpace += originalQryLength - originalFirstMatchgroupQryEndPosition;

                    qryMap.Length = QryMinSpace;

                    var lastRefLabels = new List<Label>();

                    lastRefLabels.AddRange(originalQryMatchLabels.FirstOrDefault().Value.Where(l => l.RelPosition > originalFirstMatchgroupQryEndPosition).ToList());

                    var firstMatchgroupQryEndPosition = sameQryMatchgroups[qMapId][0].QryEndPos;

                    foreach (var elb in lastRefLabels)
                    {
                        var s = (elb.RelPosition - originalFirstMatchgroupQryEndPosition) / (originalQryLength - originalFirstMatchgroupQryEndPosition);

                        qryMap.MutableLabels.FirstOrDefault(l => l.RelPosition == elb.RelPosition).RelPosition = firstMatchgroupQryEndPosition + (s * (qryMap.Length - firstMatchgroupQryEndPosition));
                    }
                }

                // Each originally unmatched label still found at its original position in either
                // list has its type reset. The "C"-plus-channel assignments come last, so that is
                // the value such a label ends with.
                foreach (var ulb in unmatchedLabels)
                {
                    if (qryMap.MutableLabels.Any(l => l.MapId == ulb.MapId && l.RelPosition == ulb.RelPosition))
                        qryMap.MutableLabels.FirstOrDefault(l => l.MapId == ulb.MapId && l.RelPosition == ulb.RelPosition).MatchType = "N";

                    if(qryMap.ImmutableLabels.Any(l => l.MapId == ulb.MapId && l.RelPosition == ulb.RelPosition))
                        qryMap.ImmutableLabels.FirstOrDefault(l => l.MapId == ulb.MapId && l.RelPosition == ulb.RelPosition).MatchType = "N";

                    if (qryMap.MutableLabels.Any(l => l.MapId == ulb.MapId && l.RelPosition == ulb.RelPosition))
                        qryMap.MutableLabels.FirstOrDefault(l => l.MapId == ulb.MapId && l.RelPosition == ulb.RelPosition).MatchType = "C" + ulb.Channel;

                    if (qryMap.ImmutableLabels.Any(l => l.MapId == ulb.MapId && l.RelPosition == ulb.RelPosition))
                        qryMap.ImmutableLabels.FirstOrDefault(l => l.MapId == ulb.MapId && l.RelPosition == ulb.RelPosition).MatchType = "C" + ulb.Channel;
                }
            }
        }
    }
}
