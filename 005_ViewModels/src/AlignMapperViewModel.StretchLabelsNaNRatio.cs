/*
 * Rescales a query map's labels so that the distances between matched labels, and the gaps between
 * consecutive match groups on the same query, equal the matching reference distances, and then
 * recomputes the map length. A first pass snapshots, for each match group, a label list, the
 * original matched query positions and the labels lying between that group and the next. Forward
 * groups are then rewritten front to back and reverse groups back to front; each group starts
 * where its neighbour ends plus the reference gap, and labels in between are placed by linear
 * interpolation. Two more passes total the new length and move the labels between groups, and a
 * final step moves the trailing labels and gives labels first typed "N" a channel type. Match
 * groups, their matches and MutableLabels are changed in place, and later passes read the
 * QryStartPos and QryEndPos values written by earlier ones.
 */
using log4net;
using Models;
using Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ViewModels 
{    
    public partial class AlignMapperViewModel
    {
        /// <summary>
        /// The groups in each list are handled by index order, and the code treats neighbouring
        /// indices as neighbouring groups along the query. Groups with an orientation other than
        /// "+" or "-" get no repositioning.
        /// </summary>
        protected void StretchLabelsNaNRatio(Dictionary<long, List<MatchGroup>> sameQryMatchgroups)
        {
            foreach (long qMapId in sameQryMatchgroups.Keys)
            {
                Map qMap = QryCMap.MapsDictionary[qMapId];
                // ImmutableLength keeps the length from before stretching, and qMap.Length is
                // overwritten further down.
                qMap.ImmutableLength = qMap.Length;
                double originalQryLength = qMap.Length;
                double newQryLength = 0;
                Dictionary<int, List<Label>> dq = new Dictionary<int, List<Label>>();
                Dictionary<int, List<Label>> immuDq = new Dictionary<int, List<Label>>();
                Dictionary<int, List<double>> originalMatchedQryLabelPositions = new Dictionary<int, List<double>>();
                Dictionary<int, List<Label>> dqAfter = new Dictionary<int, List<Label>>();
                Dictionary<int, List<double>> dqAfterQryPositions = new Dictionary<int, List<double>>();
                List<Label> matchedLabels = new List<Label>();                
                List<Label> unmatchedLabels = new List<Label>();

                // Snapshot pass, run before anything moves. The positions recorded here are the
                // only record of where the anchors were, because the later passes overwrite
                // Match.QryLabelPosition.
                for (int i = 0; i < sameQryMatchgroups[qMapId].Count; i++)
                {
                    MatchGroup mg = sameQryMatchgroups[qMapId][i];

                    // Each group gets its own new list built from ImmutableLabels. The
                    // interpolation passes read original positions from these lists.
                    dq.Add(i, qMap.ImmutableLabels.ToList());
                    immuDq.Add(i, dq[i].Where(l => l.MatchType == "M" && mg.Matches.Select(ma => ma.QryLabelPosition).Contains(l.RelPosition)).ToList());
                    // Original query positions of this group's matches, in match order. They serve
                    // as interpolation anchors and as the start and end points for the length.
                    originalMatchedQryLabelPositions.Add(i, mg.Matches.Select(ma => ma.QryLabelPosition).ToList());
                    matchedLabels.AddRange(qMap.ImmutableLabels.Where(l => l.MatchType == "M"));

                    // The last group has no following group, so dqAfter has no key for it.
                    if (i + 1 < sameQryMatchgroups[qMapId].Count)
                    {
                        switch (mg.Orientation)
                        {
                            case "+":
                                // For a forward group, the labels between two groups run from this
                                // group's end up to, but not including, the next group's start.
                                dqAfter.Add(i, dq[i].Where(l => l.RelPosition >= mg.QryEndPos && l.RelPosition < sameQryMatchgroups[qMapId][i + 1].QryStartPos).ToList());
                                dqAfterQryPositions.Add(i, dq[i].Where(l => l.RelPosition >= mg.QryEndPos && l.RelPosition < sameQryMatchgroups[qMapId][i + 1].QryStartPos).Select(l => l.RelPosition).ToList());
                                break;

                            case "-":
                                // For a reverse group the query runs the other way, so the labels
                                // between groups lie at or below this group's start and above the
                                // next group's end.
                                dqAfter.Add(i, dq[i].Where(l => l.RelPosition <= mg.QryStartPos && l.RelPosition > sameQryMatchgroups[qMapId][i + 1].QryEndPos).ToList());
                                dqAfterQryPositions.Add(i, dq[i].Where(l => l.RelPosition <= mg.QryStartPos && l.RelPosition > sameQryMatchgroups[qMapId][i + 1].QryEndPos).Select(l => l.RelPosition).ToList());
                                break;
                        }
                    }
                }

                unmatchedLabels = qMap.ImmutableLabels.Where(l => l.MatchType == "N").ToList();

                for (int img = 0; img < sameQryMatchgroups[qMapId].Count; img++)
                {
                    MatchGroup mg = sameQryMatchgroups[qMapId][img];

                    if (mg.Orientation == "+")
                    {
                        // Sets the query gap before this group equal to the reference gap.
                        // Example: previous QryEndPos 8000, previous RefEndPos 50000, this
                        // RefStartPos 52000 gives QryStartPos 10000. The first group keeps its own
                        // start.
                        mg.QryStartPos = (img == 0? mg.QryStartPos : sameQryMatchgroups[qMapId][img - 1].QryEndPos + (mg.RefStartPos - sameQryMatchgroups[qMapId][img - 1].RefEndPos));                        
                        mg.Matches[0].QryLabelPosition = mg.QryStartPos;
                        mg.MatchPositions[0].QryPosition = mg.QryStartPos;
                        // Moves the first match's label. The lookup is by label id among "M"
                        // labels on the channel equal to RefCMap.ChannelCount.
                        qMap.MutableLabels.FirstOrDefault(l => l.MatchType == "M" && l.Channel == RefCMap.ChannelCount && l.LabelId == mg.Matches[0].QryLabelId).RelPosition = mg.QryStartPos;
                        qMap.MutableLabels.FirstOrDefault(l => (l.MatchType == "M" || l.MatchType == "I") && l.LabelId == mg.Matches[0].QryLabelId).MatchType = "M";

                        for (int l = 1; l < mg.Matches.Count; l++)
                        {
                            Match m = mg.Matches[l];
                            // Each match sits at the previous match's new position plus the
                            // reference spacing. Example: previous query 10000, reference
                            // positions 52000 and 53500, gives 11500.
                            m.QryLabelPosition = mg.Matches[l - 1].QryLabelPosition + (m.RefLabelPosition - mg.Matches[l - 1].RefLabelPosition);
                            mg.MatchPositions[l].QryPosition = m.QryLabelPosition;
                            // Looks the label up by its id rather than by RelPosition, because
                            // RelPosition may already have been rewritten.
                            Label matchedLabel = qMap.MutableLabels.FirstOrDefault(ul => ul.MatchType == "M" && ul.LabelId == m.QryLabelId);
                            matchedLabel.RelPosition = m.QryLabelPosition;
                            matchedLabel.MatchType = "M";

                            double UnmatchedRelPositionBefore = originalMatchedQryLabelPositions[img][l - 1];
                            double UnmatchedRelPositionAfter = originalMatchedQryLabelPositions[img][l];
                            // Picks the labels lying strictly between the two original anchors:
                            // "I" labels, and "C" labels whose position is not among the group's
                            // reference match positions.
                            List<Label> matchedQryLabels = dq[img].Where(lb => (lb.MatchType == "I" || (lb.MatchType == "C" && !mg.Matches.Select(ma => ma.RefLabelPosition).Contains(lb.RelPosition))) && lb.RelPosition > UnmatchedRelPositionBefore && lb.RelPosition < UnmatchedRelPositionAfter).ToList();

                            foreach (Label uLb in matchedQryLabels)
                            {
                                // Fraction of the way between the original anchors. Example:
                                // anchors 1000 and 3000, label at 1500, gives 0.25. When the
                                // anchors coincide, the raw offset is used instead of dividing by
                                // zero.
                                double ratio = (UnmatchedRelPositionAfter == UnmatchedRelPositionBefore ? uLb.RelPosition - UnmatchedRelPositionBefore : (uLb.RelPosition - UnmatchedRelPositionBefore) / (UnmatchedRelPositionAfter - UnmatchedRelPositionBefore));
                                Label mLabel = qMap.MutableLabels.FirstOrDefault(ml => ml.RelPosition == uLb.RelPosition && (ml.MatchType == "M" || ml.MatchType == "I"));
                                // Maps the fraction onto the moved anchors. Continuing the
                                // example, new anchors 1000 and 5000 give 1000 + 0.25 × 4000 =
                                // 2000.
                                mLabel.RelPosition = mg.Matches[l - 1].QryLabelPosition + ratio * (m.QryLabelPosition - mg.Matches[l - 1].QryLabelPosition);
                                // A label on the channel equal to RefCMap.ChannelCount becomes
                                // "I". Any other label becomes "C" followed by its channel number.
                                mLabel.MatchType = (uLb.Channel == RefCMap.ChannelCount ? "I" : "C" + uLb.Channel);
                            }
                        }

                        mg.QryEndPos = mg.Matches.LastOrDefault().QryLabelPosition;
                    }
                }
                
                // Reverse groups are walked from the last index down, because each one is anchored
                // to the group after it.
                for (int img = sameQryMatchgroups[qMapId].Count - 1; img >= 0; img--)
                {
                    MatchGroup mg = sameQryMatchgroups[qMapId][img];

                    if(mg.Orientation == "-")
                    {
                        // Same as the forward case, mirrored. The last group keeps its start, and
                        // each earlier group starts at the following group's QryEndPos plus the
                        // reference gap.
                        mg.QryStartPos = (img == sameQryMatchgroups[qMapId].Count - 1 ? mg.QryStartPos : sameQryMatchgroups[qMapId][img + 1].QryEndPos + (mg.RefStartPos - sameQryMatchgroups[qMapId][img + 1].RefEndPos));                        
                        mg.Matches.LastOrDefault().QryLabelPosition = mg.QryStartPos;
                        mg.MatchPositions.LastOrDefault().QryPosition = mg.QryStartPos;
                        qMap.MutableLabels.FirstOrDefault(l => l.MatchType == "M" && l.Channel == RefCMap.ChannelCount && l.LabelId == mg.Matches.Last().QryLabelId).RelPosition = mg.QryStartPos;
                        qMap.MutableLabels.FirstOrDefault(l => (l.MatchType == "M" || l.MatchType == "I") && l.LabelId == mg.Matches.Last().QryLabelId).MatchType = "M";

                        for (int l = mg.Matches.Count - 2; l >= 0 ; l--)
                        {
                            Match m = mg.Matches[l];
                            // Walking matches backwards, each query position grows by the
                            // reference spacing to the next match. Example: next match at query
                            // 20000, reference 60000 versus this 58000, gives 22000.
                            m.QryLabelPosition = mg.Matches[l + 1].QryLabelPosition + (mg.Matches[l + 1].RefLabelPosition - m.RefLabelPosition);
                            mg.MatchPositions[l].QryPosition = m.QryLabelPosition;
                            Label matchedLabel = qMap.MutableLabels.FirstOrDefault(ul => ul.MatchType == "M" && ul.LabelId == m.QryLabelId);
                            matchedLabel.RelPosition = m.QryLabelPosition;
                            matchedLabel.MatchType = "M";

                            // The anchors are swapped relative to the forward case: "before" is
                            // the later match index and "after" the earlier one.
                            double UnmatchedRelPositionBefore = originalMatchedQryLabelPositions[img][l + 1];
                            double UnmatchedRelPositionAfter = originalMatchedQryLabelPositions[img][l];
                            List<Label> matchedQryLabels = dq[img].Where(lb => (lb.MatchType == "I" || (lb.MatchType == "C" && !mg.Matches.Select(ma => ma.RefLabelPosition).Contains(lb.RelPosition))) && lb.RelPosition > UnmatchedRelPositionBefore && lb.RelPosition < UnmatchedRelPositionAfter).ToList();

                            foreach (Label uLb in matchedQryLabels)
                            {
                                double ratio = (UnmatchedRelPositionAfter == UnmatchedRelPositionBefore ? uLb.RelPosition - UnmatchedRelPositionBefore : (uLb.RelPosition - UnmatchedRelPositionBefore) / (UnmatchedRelPositionAfter - UnmatchedRelPositionBefore));
                                Label mLabel = qMap.MutableLabels.FirstOrDefault(ml => ml.RelPosition == uLb.RelPosition && (ml.MatchType == "M" || ml.MatchType == "I"));
                                mLabel.RelPosition = mg.Matches[l + 1].QryLabelPosition + ratio * (m.QryLabelPosition - mg.Matches[l + 1].QryLabelPosition);
                                mLabel.MatchType = (mLabel.Channel == RefCMap.ChannelCount ? "I" : "C" + mLabel.Channel);
                            }
                        }

                        // In a reverse group the first match ends up furthest along the query, so
                        // it gives QryEndPos.
                        mg.QryEndPos = mg.Matches.FirstOrDefault().QryLabelPosition;
                    }
                }                

                // Length pass for forward groups. It reads the start and end values set by the
                // rewrite passes above.
                for (int img = 0; img < sameQryMatchgroups[qMapId].Count; img++)
                {
                    MatchGroup mg = sameQryMatchgroups[qMapId][img];

                    if (mg.Orientation == "+")
                    {
                        if (img == 0)
                        {
                            // The segment before the first match is kept at its original size, so
                            // the length starts at group 0's first original match position.
                            newQryLength = originalMatchedQryLabelPositions[0].FirstOrDefault();
                        }
                        newQryLength += mg.QryEndPos - mg.QryStartPos;

                        if (img < (sameQryMatchgroups[qMapId].Count - 1))
                        {
                            newQryLength += sameQryMatchgroups[qMapId][img + 1].QryStartPos - sameQryMatchgroups[qMapId][img].QryEndPos;

                            List<Label> dqLabels = (dqAfter.ContainsKey(img) ? dqAfter[img] : null);                            

                            foreach(Label uLb in dqLabels)
                            {
                                // Fraction of the way from this group's last original match to the
                                // next group's first original match, with the same equal-anchor
                                // fallback as above.
                                double ratio = (originalMatchedQryLabelPositions[img + 1].FirstOrDefault() == originalMatchedQryLabelPositions[img].LastOrDefault() ? uLb.RelPosition - originalMatchedQryLabelPositions[img].LastOrDefault() : (uLb.RelPosition - originalMatchedQryLabelPositions[img].LastOrDefault()) / (originalMatchedQryLabelPositions[img + 1].FirstOrDefault() - originalMatchedQryLabelPositions[img].LastOrDefault()));
                                // The label is found in MutableLabels by its original position,
                                // with no type filter, and moved onto the new gap between this
                                // group's end and the next group's start.
                                qMap.MutableLabels.FirstOrDefault(l => l.RelPosition == uLb.RelPosition).RelPosition = mg.QryEndPos + ratio * (sameQryMatchgroups[qMapId][img + 1].QryStartPos - mg.QryEndPos);
                            }
                        }
                    }
                }

                // Length pass for reverse groups, walked from the last index. If the last group is
                // reverse, it resets newQryLength and so discards any total from the forward pass.
                for (int img = sameQryMatchgroups[qMapId].Count - 1; img >= 0; img--)
                {
                    MatchGroup mg = sameQryMatchgroups[qMapId][img];

                    if (mg.Orientation == "-")
                    {
                        if (img == sameQryMatchgroups[qMapId].Count - 1)
                        {
                            var lastdq = originalMatchedQryLabelPositions.LastOrDefault();
                            // For the last group, walked first, the length starts from the last
                            // original match position of the last group.
                            newQryLength = lastdq.Value.LastOrDefault();
                        }
                        newQryLength += mg.QryEndPos - mg.QryStartPos;

                        if (img > 0)
                        {
                            newQryLength += sameQryMatchgroups[qMapId][img - 1].QryStartPos - sameQryMatchgroups[qMapId][img].QryEndPos;

                            List<Label> dqLabels = (dqAfter.ContainsKey(img - 1) ? dqAfter[img - 1] : null);

                            if(dqLabels != null)
                            {
                                foreach (Label uLb in dqLabels)
                                {
                                    // The labels between groups img-1 and img were collected under
                                    // key img-1. Their fraction runs from group img's first
                                    // original match to group img-1's last.
                                    double ratio = (originalMatchedQryLabelPositions[img - 1].LastOrDefault() == originalMatchedQryLabelPositions[img].FirstOrDefault() ? uLb.RelPosition - originalMatchedQryLabelPositions[img].FirstOrDefault() : (uLb.RelPosition - originalMatchedQryLabelPositions[img].FirstOrDefault()) / (originalMatchedQryLabelPositions[img - 1].LastOrDefault() - originalMatchedQryLabelPositions[img].FirstOrDefault()));
                                    qMap.MutableLabels.FirstOrDefault(l => l.RelPosition == uLb.RelPosition).RelPosition = sameQryMatchgroups[qMapId][img].QryEndPos + ratio * (sameQryMatchgroups[qMapId][img - 1].QryStartPos - sameQryMatchgroups[qMapId][img].QryEndPos);
                                }
                            }                            
                        }
                    }
                }                

                // Tail for maps that start with a forward group. The part after the last original
                // match keeps its original size.
                if (sameQryMatchgroups[qMapId].FirstOrDefault().Orientation == "+")
                {
                    double originalLastMatchgroupQryEndPosition = originalMatchedQryLabelPositions.LastOrDefault().Value.LastOrDefault();
                    // Example: original length 100000 and last original match at 90000 add 10000.
                    newQryLength += (originalQryLength - originalLastMatchgroupQryEndPosition);
                    
                    qMap.Length = newQryLength;

                    List<Label> dqLabels = new List<Label>();
                    // Only "N" labels past the last match are moved in the tail, from the new last
                    // group end to the new length.
                    dqLabels.AddRange(dq.LastOrDefault().Value.Where(l => l.MatchType == "N" && l.RelPosition > originalLastMatchgroupQryEndPosition).ToList());
                    double lastMgQryEndPos = sameQryMatchgroups[qMapId].LastOrDefault().QryEndPos;

                    foreach (Label uLb in dqLabels)
                    {                        
                        // Fraction of the way through the original tail. If the last match sits
                        // exactly at the map end, the raw offset is used.
                        double ratio = (originalQryLength == originalLastMatchgroupQryEndPosition ? uLb.RelPosition - originalLastMatchgroupQryEndPosition : (uLb.RelPosition - originalLastMatchgroupQryEndPosition) / (originalQryLength - originalLastMatchgroupQryEndPosition));
                        qMap.MutableLabels.FirstOrDefault(l => l.RelPosition == uLb.RelPosition).RelPosition = lastMgQryEndPos + ratio * (qMap.Length - lastMgQryEndPos);                        
                            
                    }
                }

                // This check is separate from the forward-tail check. If the first group is "+"
                // and the last is "-", both run, and both add to the length and set it.
                if (sameQryMatchgroups[qMapId].LastOrDefault().Orientation == "-")
                {
                    double originalFirstMatchgroupQryEndPosition = originalMatchedQryLabelPositions[0].FirstOrDefault();
                    // For a reverse layout, the first original match of group 0 is treated as the
                    // start of the unchanged tail.
                    newQryLength += (originalQryLength - originalFirstMatchgroupQryEndPosition);

                    qMap.Length = newQryLength;

                    List<Label> dqLabels = new List<Label>();
                    // Moves the "N" labels beyond that match. They are placed between group 0's
                    // new QryEndPos and the new length.
                    dqLabels.AddRange(dq.FirstOrDefault().Value.Where(l => l.MatchType == "N" && l.RelPosition > originalFirstMatchgroupQryEndPosition).ToList());
                    double firstMgQryEndPos = sameQryMatchgroups[qMapId][0].QryEndPos;

                    foreach (Label uLb in dqLabels)
                    {
                        double ratio = (originalQryLength == originalFirstMatchgroupQryEndPosition ? uLb.RelPosition - originalFirstMatchgroupQryEndPosition : (uLb.RelPosition - originalFirstMatchgroupQryEndPosition) / (originalQryLength - originalFirstMatchgroupQryEndPosition));
                        qMap.MutableLabels.FirstOrDefault(l => l.RelPosition == uLb.RelPosition).RelPosition = firstMgQryEndPos + ratio * (qMap.Length - firstMgQryEndPos);
                    }
                }                

                // Goes back to every label that was "N" in ImmutableLabels before stretching.
                foreach (Label ulb in unmatchedLabels)
                {
                    if (qMap.MutableLabels.Any(l => l.MatchType == "N" && l.LabelId == ulb.LabelId))
                    {
                        qMap.MutableLabels.FirstOrDefault(l => l.MatchType == "N" && l.LabelId == ulb.LabelId).MatchType = "N";
                    }

                    if (qMap.ImmutableLabels.Any(l => l.MatchType == "N" && l.LabelId == ulb.LabelId))
                    {
                        qMap.ImmutableLabels.FirstOrDefault(l => l.MatchType == "N" && l.LabelId == ulb.LabelId).MatchType = "N";
                    }

                    // Gives the label with the same id and channel, in both the mutable and
                    // immutable lists, the type "C" followed by its channel number. Because this
                    // runs last, these labels end up with a "C" type rather than "N".
                    if (qMap.MutableLabels.Any(l => l.LabelId == ulb.LabelId & l.Channel == ulb.Channel))
                    {
                        qMap.MutableLabels.FirstOrDefault(l => l.LabelId == ulb.LabelId & l.Channel == ulb.Channel).MatchType = "C" + ulb.Channel;
                    }

                    if (qMap.ImmutableLabels.Any(l => l.LabelId == ulb.LabelId & l.Channel == ulb.Channel))
                    {
                        qMap.ImmutableLabels.FirstOrDefault(l => l.LabelId == ulb.LabelId & l.Channel == ulb.Channel).MatchType = "C" + ulb.Channel;
                    }
                }             
            }            
        }
    }
}
