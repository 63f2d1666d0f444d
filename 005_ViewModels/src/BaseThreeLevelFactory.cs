/*
 * Shared base for three-level factories: it keeps one XmapperVerticesFactory per sample and the
 * last xmap1 path, and it loads a second xmap into a query map and then rescales that map.
 * getXmap2Vertices builds a new AlignMapperVerticesFactory from the xmap2 settings and runs it
 * against the query map. scaleMolecules then rewrites every molecule and label position of that
 * map in place and stores the scale and centring values on it. The derived loadXmap2 calls these
 * two methods in that order on the same map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Models;

namespace ViewModels
{
    public class BaseThreeLevelFactory
    {
        /// <summary>
        /// Holds the factory created by the most recent reload; earlier ones stay reachable only
        /// through the list below.
        /// </summary>
        public XmapperVerticesFactory xmapperVerticesFactory;
        /// <summary>
        /// Indexed as sampleId - 1 by LoadXmap1, so entry k belongs to sample k + 1.
        /// </summary>
        public List<XmapperVerticesFactory> xmapperVerticesFactories = new List<XmapperVerticesFactory>();
        /// <summary>
        /// Replaced by a new instance on every getXmap2Vertices call.
        /// </summary>
        private AlignMapperVerticesFactory alignMapperVerticesFactory;
        protected string _xmap1;
        protected GLModel3 glModel3;

        protected void getXmap2Vertices(GLMap qryMap, 
                                     string xmap2, 
                                     float confidence,
                                     MoleculeAlignment moleculeAlignment,
                                     StretchMatches stretchMatches,
                                        StretchMatchgroups stretchMatchgroups,
                                     bool sortMolsConfidence,
                                     bool testMode)
        {
            alignMapperVerticesFactory = new AlignMapperVerticesFactory
                                                {
                                                    XmapFile = xmap2,
                                                    SortConfidence = sortMolsConfidence,
                                                    Confidence = confidence,
                                                };
            // ProcessXmap2 runs before SetGLViewModel2, which passes the query map on to the
            // freshly processed factory.
            alignMapperVerticesFactory.ProcessXmap2(xmap2, moleculeAlignment, stretchMatches, stretchMatchgroups, testMode);
            alignMapperVerticesFactory.SetGLViewModel2(qryMap, testMode);
        }

        /// <summary>
        /// Each molecule and label position x becomes x * scale * m - offset, where scale =
        /// |queryDist / refDist| and m is +1 or -1. The method returns early when query.GlLabels is
        /// null.
        /// </summary>
        protected void scaleMolecules(GLMap query)
        {
            // scale query molecule to match xmap 1 molecule
            if (query.GlLabels == null) return;
            // The reference is the first molecule, so GLMolecules and both label arrays must be
            // non-empty, or the indexing and First/Last throw.
            var refMolecule = query.GLMolecules[0];

            double refDist = refMolecule.GlLabels.NormalizedPositions.Last() - refMolecule.GlLabels.NormalizedPositions.First();
            // Starts at 1 and ends as -1 when the map is forward and not inverted, or reverse and
            // inverted; it stays 1 when exactly one of the two holds.
            int qryMolOrientationMultiplier = 1;
            
            if (query.Orientation != Orientation.Reverse && !query.IsInverted)
                qryMolOrientationMultiplier = -1;
            if (query.Orientation == Orientation.Reverse && !query.IsInverted)
                qryMolOrientationMultiplier = 1;
            if (query.Orientation != Orientation.Reverse && query.IsInverted)
                qryMolOrientationMultiplier = 1;
            if (query.Orientation == Orientation.Reverse && query.IsInverted)
                qryMolOrientationMultiplier = -1;

            // If refDist is zero (one reference label, or all labels at one spot) the scale is 1.
            double queryDist = query.GlLabels.NormalizedPositions.Last() - query.GlLabels.NormalizedPositions.First();
            
            // use ratio of distance between labels to find scale
            double scale = refDist == 0 ? 1 : Math.Abs(queryDist / refDist);

            // make sure scaled qry start position is not beyond the left of x = 0
            double firstRefPos = (refMolecule.GlLabels.NormalizedPositions[0] < refMolecule.GlLabels.NormalizedPositions.Last()) ? refMolecule.GlLabels.NormalizedPositions[0] : refMolecule.GlLabels.NormalizedPositions.Last();
            // Takes the smaller end of the query labels, which handles positions stored in
            // descending order.
            double firstQryPos = (query.GlLabels.NormalizedPositions[0] < query.GlLabels.NormalizedPositions.Last()) ? query.GlLabels.NormalizedPositions[0] : query.GlLabels.NormalizedPositions.Last();
            // Worked example: reference labels 0..10, query labels 0..20, forward and not inverted
            // give scale 2 and m = -1; offset = 0 - 0 = 0, then +20 below gives 20, so labels 0
            // and 20 become -20 and -60.
            double xOffsetDistance = firstRefPos * scale * qryMolOrientationMultiplier - firstQryPos;

            // Only the two cases with m = -1 shift the offset by queryDist; the other two keep it
            // unchanged.
            if (query.Orientation != Orientation.Reverse && !query.IsInverted)
                xOffsetDistance += queryDist;
            if (query.Orientation == Orientation.Reverse && query.IsInverted)
                xOffsetDistance -= queryDist;

            // Only label positions update these extremes; start and end positions of the molecules
            // do not.
            double smallestXValue = double.MaxValue;
            double largestXValue = double.MinValue; 
            foreach (var mol in query.GLMolecules)
            { 
                mol.NormalizedStartPosition = mol.NormalizedStartPosition*scale*qryMolOrientationMultiplier - xOffsetDistance;
                mol.NormalizedEndPosition = mol.NormalizedEndPosition*scale*qryMolOrientationMultiplier - xOffsetDistance;
                for(var i=0;i<mol.GlLabels.NormalizedPositions.Length;i++)
                {
                    mol.GlLabels.NormalizedPositions[i] = mol.GlLabels.NormalizedPositions[i]*scale*qryMolOrientationMultiplier - xOffsetDistance;
                    smallestXValue = (mol.GlLabels.NormalizedPositions[i] < smallestXValue) ? mol.GlLabels.NormalizedPositions[i] : smallestXValue;
                    largestXValue = (mol.GlLabels.NormalizedPositions[i] > largestXValue) ? mol.GlLabels.NormalizedPositions[i] : largestXValue;
                }
            }
            double qSpan = largestXValue - smallestXValue;
            // Continuing the example: span 40, midpoint -40, divided by scale 2 gives -20, so the
            // centring position stored is 20 and the scale factor is 0.5.
            double xOffsetCenteringPosition = (smallestXValue + (qSpan / 2)) / scale;
            query.GL_ScaleFactor = (1 / scale);
            query.GL_XOffsetCenteringPosition = -xOffsetCenteringPosition;
        }
    }
}
