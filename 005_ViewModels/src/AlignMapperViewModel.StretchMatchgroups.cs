using System;
using System.Collections.Generic;
using System.Linq;

using Models;
using NetJSON;
using System.Windows;

namespace ViewModels
{
    public partial class AlignMapperViewModel
    {
        #region HighlightCMapStrip method and related stuff

        /// <summary>
        /// If the best, second-best, and third-best MatchGroups for a given QryMap have the same Orientation
        /// and Reference, then stretch all those match groups to fit best.
        /// </summary>
        /// <param name="sameQryMatchgroups"> Same-orientation, same-reference xmaps </param>
        protected void StretchMatchgroups(Dictionary<long, List<MatchGroup>> sameQryMatchgroups)
        {
            foreach (var qMapId in sameQryMatchgroups.Keys)
            {
                // This throws if a query map id in the input has no entry in QryCMap.
                var qMap = QryCMap.MapsDictionary[qMapId];
                // Maps change throughout this method, so we need dictionaries to distinguish between the Original (for Calculations),
                // Unmapped (for matching & deleting), and Labels labels
                var originalMatchedLabels = new Dictionary<int, List<Label>>();
                var unmatchedLabels = new Dictionary<int, List<Label>>();
                var originalMatchedLabelPositions = new Dictionary<int, List<double>>();
                var unmatchedMatchedLabels = new Dictionary<int, List<Label>>();
                var unmatchedMatchedLabelPositions = new Dictionary<int, List<double>>();
                var matchedLabels = new List<Label>();
                var allLabels = new List<Label>();

                for (var i = 0; i < sameQryMatchgroups[qMapId].Count; i++)
                {
                    var mg = sameQryMatchgroups[qMapId][i];
                    // Each match group takes its own snapshot list of the labels. The list is a
                    // copy, but the Label objects inside it are shared with the map.
                    originalMatchedLabels.Add(i, qMap.ImmutableLabels.ToList());
                    unmatchedLabels.Add(i, qMap.ImmutableLabels.Where(l => l.MatchType == "U").ToList());
                    // These are the anchor positions before any movement. They are indexed in step
                    // with mg.Matches, so both lists must keep the same order and length.
                    originalMatchedLabelPositions.Add(i,
                        mg.Matches.Select(ma => ma.QryLabelPosition).ToList());
                    matchedLabels.AddRange(qMap.ImmutableLabels.Where(l => l.MatchType.StartsWith("F")).ToList());

                    // The last match group never gets an entry here, so these two dictionaries
                    // hold one entry fewer than the number of groups.
                    if (i + 1 < sameQryMatchgroups[qMapId].Count)
                    {
                        unmatchedMatchedLabels.Add(i,
                            originalMatchedLabels[i].Where(l => l.MatchType == "M").ToList());
                        unmatchedMatchedLabelPositions.Add(i, originalMatchedLabels[i].Where(l => l.MatchType == "M")
                            .Select(l => l.RelPosition).ToList());
                    }
                }

                // allLabels keeps the map's label order and drops duplicates that matchedLabels
                // may have picked up across several match groups.
                allLabels = qMap.ImmutableLabels.Where(l => matchedLabels.Contains(l)).ToList();

                for (var img = 0; img < sameQryMatchgroups[qMapId].Count; img++)
                {
                    var mg = sameQryMatchgroups[qMapId][img];
                    switch (mg.Orientation)
                    {
                        case "+":
                            {
                                double oldGapStart;
                                double oldGapEnd;
                                // Calculate along the positive strand

                                // For each pair of consecutive matched labels along the positive strand
                                for (var l = 1; l < mg.Matches.Count; l++)
                                {
                                    // For all unmatched and unmatched labels 
                                    var labelsToChange = originalMatchedLabels[img].Where(x => x.RelPosition >= mg.Matches[l - 1].QryLabelPosition && x.RelPosition <= mg.Matches[l].QryLabelPosition);
                                    // The anchors are read from positions captured before any
                                    // label moved, so the fraction is always measured against the
                                    // unmoved gap even after earlier pairs have shifted labels.
                                    oldGapStart = originalMatchedLabelPositions[img][l - 1];
                                    oldGapEnd = originalMatchedLabelPositions[img][l];

                                    foreach (var uLb in labelsToChange)
                                    {
                                        // fraction places the label within the old gap, where 0 is
                                        // the left anchor and 1 is the right one. With oldGapStart
                                        // 100, oldGapEnd 300 and RelPosition 150, fraction is
                                        // 0.25, and with new anchors at 100 and 500 the label
                                        // moves to 200. Equal anchor positions divide by zero and
                                        // give NaN or infinity.
                                        var fraction = (uLb.RelPosition - oldGapStart) / (oldGapEnd - oldGapStart);
                                        // MutableLabels holds clones of ImmutableLabels, so the
                                        // label is found by its id and channel; the writes below
                                        // leave the label that originalMatchedLabels holds as it is.
                                        var newLabel = qMap.MutableLabels.FirstOrDefault(lb => lb.LabelId == uLb.LabelId && lb.Channel == uLb.Channel);
                                        newLabel.RelPosition = mg.Matches[l - 1].QryLabelPosition + fraction * (mg.Matches[l].QryLabelPosition - mg.Matches[l - 1].QryLabelPosition);
                                        // A label whose channel equals the reference channel count
                                        // is tagged "I". Every other channel gets "C" followed by
                                        // its channel number.
                                        newLabel.MatchType = uLb.Channel == RefCMap.ChannelCount ? "I" : ("C" + uLb.Channel);
                                    }

                                } // For all unmatched and unmatched labels
                                break;
                            } // For each pair of consecutive matched labels along the positive strand

                        case "-":
                            {
                                double oldGapStart;
                                double oldGapEnd;
                                // Calculate along the reverse strand
                                // For each pair of consecutive matched labels along the reverse strand
                                for (var l = mg.Matches.Count - 2; l >= 0; l--)
                                {
                                    // For all unmatched and unmatched labels 
                                    var labelsToChange = originalMatchedLabels[img].Where(x => x.RelPosition >= mg.Matches[l + 1].QryLabelPosition && x.RelPosition <= mg.Matches[l].QryLabelPosition);
                                    // On the reverse strand the pair is walked from the high index
                                    // down, so Matches[l + 1] is the lower query position and
                                    // serves as the gap start. The fraction still runs from 0 at
                                    // that anchor to 1 at Matches[l].
                                    oldGapStart = originalMatchedLabelPositions[img][l + 1];
                                    oldGapEnd = originalMatchedLabelPositions[img][l];

                                    foreach (var uLb in labelsToChange)
                                    {
                                        var fraction = (uLb.RelPosition - oldGapStart) / (oldGapEnd - oldGapStart);
                                        var newLabel = qMap.MutableLabels.FirstOrDefault(lb => lb.LabelId == uLb.LabelId && lb.Channel == uLb.Channel);
                                        newLabel.RelPosition = mg.Matches[l + 1].QryLabelPosition + fraction * (mg.Matches[l].QryLabelPosition - mg.Matches[l + 1].QryLabelPosition);
                                        newLabel.MatchType = uLb.Channel == RefCMap.ChannelCount ? "I" : ("C" + uLb.Channel);
                                    }
                                } // For all unmatched and unmatched labels
                            } // For each pair of consecutive matched labels along the reverse strand
                            break;
                    }
                }

                // Only the first match group in the list for this query map is rescaled. Its Mid
                // is looked up in Xmap so that the stored match group is the one edited.
                var mgToUpdate = Xmap.MatchGroups.FirstOrDefault(x => x.XMapId.Equals(sameQryMatchgroups[qMapId].First().XMapId));
                stretchFactor = mgToUpdate.QryToRefStretch;
                // A stretch of exactly 1 leaves nothing to rescale, so the rest of this map's
                // handling, including the relabelling below, is skipped. A stretch of 0 would
                // divide by zero in every step that follows.
                if (stretchFactor == 1) continue;

                // Every query-side coordinate is divided by the same factor so that starts, ends,
                // match positions, map length and label positions all stay on the reference scale
                // together. Dividing only some of them would misalign the drawing. A factor of 2
                // turns a label at 400 into 200.
                mgToUpdate.QryStartPos /= stretchFactor;
                mgToUpdate.QryEndPos /= stretchFactor;

                foreach (var mat in mgToUpdate.Matches)
                {
                    mat.QryLabelPosition /= stretchFactor;
                }

                foreach (var pair in mgToUpdate.MatchPositions)
                {
                    pair.QryPosition /= stretchFactor;
                }

                qMap.Length /= stretchFactor;

                foreach (var lb in qMap.MutableLabels)
                {
                    lb.RelPosition /= stretchFactor;
                }

                // "N" is written first and then overwritten by "C" plus the channel, so only the
                // channel tag remains after this loop. The label is found by id and channel in both
                // the mutable and immutable lists.
                foreach (var label in allLabels)
                {
                    if (qMap.MutableLabels.Any(l => l.LabelId == label.LabelId && l.Channel == label.Channel))
                    {
                        qMap.MutableLabels.FirstOrDefault(ul => ul.LabelId == label.LabelId && ul.Channel == label.Channel).MatchType = "N";
                    }

                    if (qMap.ImmutableLabels.Any(l => l.LabelId == label.LabelId && l.Channel == label.Channel))
                    {
                        qMap.ImmutableLabels.FirstOrDefault(ul => ul.LabelId == label.LabelId && ul.Channel == label.Channel).MatchType = "N";
                    }

                    if (qMap.MutableLabels.Any(l => l.LabelId == label.LabelId && l.Channel == label.Channel))
                    {
                        qMap.MutableLabels.FirstOrDefault(ul => ul.LabelId == label.LabelId && ul.Channel == label.Channel).MatchType = "C" + label.Channel;
                    }

                    if (qMap.ImmutableLabels.Any(l => l.LabelId == label.LabelId && l.Channel == label.Channel))
                    {
                        qMap.ImmutableLabels.FirstOrDefault(ul => ul.LabelId == label.LabelId && ul.Channel == label.Channel).MatchType = "C" + label.Channel;
                    }
                }
            }
        }

        /// <summary>
        /// If the best, second-best, and third-best MatchGroups of a given QryMap have the same Orientation
        /// and Reference, then highlight the unmatched CMap labels that are bounded on either side by matched labels
        /// </summary>
        /// <param name="sameQryMatchgroups"> Same-orientation, same-reference xmaps </param>
        protected void HighlightUnmatchedLabelsOriginal(
            Dictionary<long, List<MatchGroup>> sameQryMatchgroups)
        {
            foreach (var qMapId in sameQryMatchgroups.Keys)
            {
                var qMap = QryCMap.MapsDictionary[qMapId];
                // Maps change throughout this method, so we need dictionaries to distinguish between the Original (for Calculations),
                // Unmapped (for matching & deleting), and Labels labels
                var originalMatchedLabels = new Dictionary<int, List<Label>>();
                var unmatchedLabels = new Dictionary<int, List<Label>>();
                var originalMatchedLabelPositions = new Dictionary<int, List<double>>();
                var unmatchedMatchedLabels = new Dictionary<int, List<Label>>();
                var unmatchedMatchedLabelPositions = new Dictionary<int, List<double>>();
                var matchedLabels = new List<Label>();
                var allLabels = new List<Label>();
                for (var i = 0; i < sameQryMatchgroups[qMapId].Count; i++)
                {
                    var mg = sameQryMatchgroups[qMapId][i];
                    originalMatchedLabels.Add(i, qMap.ImmutableLabels.ToList());
                    unmatchedLabels.Add(i, qMap.ImmutableLabels.Where(l => l.MatchType == "U").ToList());
                    originalMatchedLabelPositions.Add(i,
                        mg.Matches.Select(ma => ma.QryLabelPosition).ToList());
                    // This gathers labels whose type starts with "M", where StretchMatchgroups
                    // gathers those starting with "F". The set that gets relabelled afterwards
                    // therefore differs between the two methods.
                    matchedLabels.AddRange(qMap.ImmutableLabels.Where(l => l.MatchType.StartsWith("M")).ToList());

                    if (i + 1 < sameQryMatchgroups[qMapId].Count)
                    {
                        unmatchedMatchedLabels.Add(i,
                            originalMatchedLabels[i].Where(l => l.MatchType == "M").ToList());
                        unmatchedMatchedLabelPositions.Add(i, originalMatchedLabels[i].Where(l => l.MatchType == "M")
                            .Select(l => l.RelPosition).ToList());
                    }
                }

                allLabels = qMap.ImmutableLabels.Where(l => matchedLabels.Contains(l)).ToList();

                // Match groups are applied in list order. A label inside the gaps of more than one
                // group ends up with the position and type from the last group that covers it.
                for (var i = 0; i < sameQryMatchgroups[qMapId].Count; i++)
                {
                    var mg = sameQryMatchgroups[qMapId][i];

                    switch (mg.Orientation)
                    {
                        case "+":
                            {
                                double oldGapStart;
                                double oldGapEnd;
                                // Calculate along the positive strand

                                // For each pair of consecutive matched labels along the positive strand
                                for (var l = 1; l < mg.Matches.Count; l++)
                                {
                                    // For all unmatched and unmatched labels 
                                    var labelsToChange = originalMatchedLabels[i].Where(x => x.RelPosition >= mg.Matches[l - 1].QryLabelPosition && x.RelPosition <= mg.Matches[l].QryLabelPosition);
                                    oldGapStart = originalMatchedLabelPositions[i][l - 1];
                                    oldGapEnd = originalMatchedLabelPositions[i][l];

                                    foreach (var uLb in labelsToChange)
                                    {
                                        var fraction = (uLb.RelPosition - oldGapStart) / (oldGapEnd - oldGapStart);
                                        // FirstOrDefault returns null when the label is not in
                                        // MutableLabels, and the next line would then throw.
                                        var newLabel = qMap.MutableLabels.FirstOrDefault(lb => ReferenceEquals(lb, uLb));
                                        newLabel.RelPosition = mg.Matches[l - 1].QryLabelPosition + fraction * (mg.Matches[l].QryLabelPosition - mg.Matches[l - 1].QryLabelPosition);
                                        newLabel.MatchType = uLb.Channel == RefCMap.ChannelCount ? "I" : ("C" + uLb.Channel);
                                    }

                                } // For all unmatched and unmatched labels
                                break;
                            } // For each pair of consecutive matched labels along the positive strand

                        case "-":
                            {
                                double oldGapStart;
                                double oldGapEnd;
                                // Calculate along the reverse strand
                                // For each pair of consecutive matched labels along the reverse strand
                                for (var l = mg.Matches.Count - 2; l >= 0; l--)
                                {
                                    // For all unmatched and unmatched labels 
                                    var labelsToChange = originalMatchedLabels[i].Where(x => x.RelPosition >= mg.Matches[l + 1].QryLabelPosition && x.RelPosition <= mg.Matches[l].QryLabelPosition);
                                    oldGapStart = originalMatchedLabelPositions[i][l + 1];
                                    oldGapEnd = originalMatchedLabelPositions[i][l];

                                    foreach (var uLb in labelsToChange)
                                    {
                                        var fraction = (uLb.RelPosition - oldGapStart) / (oldGapEnd - oldGapStart);
                                        var newLabel = qMap.MutableLabels.FirstOrDefault(lb => ReferenceEquals(lb, uLb));
                                        newLabel.RelPosition = mg.Matches[l + 1].QryLabelPosition + fraction * (mg.Matches[l].QryLabelPosition - mg.Matches[l + 1].QryLabelPosition);
                                        newLabel.MatchType = uLb.Channel == RefCMap.ChannelCount ? "I" : ("C" + uLb.Channel);
                                    }
                                } // For all unmatched and unmatched labels
                            } // For each pair of consecutive matched labels along the reverse strand
                            break;
                    }
                }

                // Unlike StretchMatchgroups, this method never rescales, so the relabelling always
                // runs for every query map.
                foreach (var label in allLabels)
                {
                    if (qMap.MutableLabels.Any(l => ReferenceEquals(l, label)))
                    {
                        qMap.MutableLabels.FirstOrDefault(ul => ReferenceEquals(ul, label)).MatchType = "N";
                    }

                    if (qMap.ImmutableLabels.Any(l => ReferenceEquals(l, label)))
                    {
                        qMap.ImmutableLabels.FirstOrDefault(ul => ReferenceEquals(ul, label)).MatchType = "N";
                    }

                    if (qMap.MutableLabels.Any(l => ReferenceEquals(l, label)))
                    {
                        qMap.MutableLabels.FirstOrDefault(ul => ReferenceEquals(ul, label)).MatchType = "C" + label.Channel;
                    }

                    if (qMap.ImmutableLabels.Any(l => ReferenceEquals(l, label)))
                    {
                        qMap.ImmutableLabels.FirstOrDefault(ul => ReferenceEquals(ul, label)).MatchType = "C" + label.Channel;
                    }
                }
            }
        }

        #endregion
    }
}
