/*
 * Loads per-sample xmap1 files into multi-sample vertex factories and returns their GLModel3, and
 * loads an xmap2 into a query map. LoadXmap1 appends a factory only when reloading and then reads
 * the list at sampleId - 1. Sample ids are therefore 1-based, and each sample's factory must have
 * been added by an earlier reload in sample order.
 */
using System.IO;
using Models;

namespace ViewModels
{
    public class QueryAnchorQueryFactory:BaseThreeLevelFactory
    {

        /// <summary>
        /// Uses a throwaway factory that is not added to the list; a true result from its loader
        /// means error, and null is returned.
        /// </summary>
        public GLModel3 LoadBedCMapXMap(string xmap1,int sampleId)
        {
            var xmapPerSampleFactory = new XmapperVerticesMultiSamplesFactory
                                              {
                                                  XmapFile = xmap1,
                                              };
            var error = xmapPerSampleFactory.LoadBedCMapXMap(xmap1);
            if(!error)
                return xmapPerSampleFactory.GetMultiSamplesGLModel3(sampleId); // returns 0-based
            return null;
        }
        /// <summary>
        /// When reloading, _xmap1 is assigned even if xmap1 is null; otherwise a null xmap1 leaves
        /// the stored path as it was.
        /// </summary>
        public GLModel3 LoadXmap1(string xmap1, int selectedAnchorId, int confidence,int sampleId, ReloadXmap1 reloadXmap1)
        {
            if (xmap1 != null)
                _xmap1 = xmap1;
            if (reloadXmap1 == ReloadXmap1.True)
            {
                xmapperVerticesFactory = new XmapperVerticesMultiSamplesFactory
                                 {
                                     XmapFile = xmap1,
                                     SelectedAnchorMapId = selectedAnchorId,
                                     Confidence = confidence,
                                 };
                xmapperVerticesFactories.Add(xmapperVerticesFactory);
                _xmap1 = xmap1;
            }
            // Throws ArgumentOutOfRangeException when no factory has yet been added for this
            // sampleId.
            var error = xmapperVerticesFactories[sampleId - 1].ProcessXmap1(xmap1, selectedAnchorId, false,reloadXmap1);
            if(!error)
                glModel3 = xmapperVerticesFactories[sampleId - 1].GetMultiSamplesGLModel3(sampleId); // returns 0-based
            // On error this returns null, not the model from the previous successful load.
            return error ? null : glModel3;
        }

        public void UpdateQryXmap2(GLMap qryMap, string _xmap2, float confidence,
                                      MoleculeAlignment moleculeAlignment, StretchMatches stretchMatches,
                                      StretchMatchgroups stretchMatchgroups, bool sortMolsConfidence,
                                      bool testMode)
        {
            // If the file does not exist, nothing runs and the query map keeps its current
            // positions.
            if (File.Exists(_xmap2))
            {
                loadXmap2(qryMap, _xmap2,confidence, moleculeAlignment, stretchMatches, stretchMatchgroups, sortMolsConfidence,testMode);
            }
        }

        private void loadXmap2(GLMap qryMap,string xmap2,float confidence, MoleculeAlignment moleculeAlignment,
                               StretchMatches stretchMatches, StretchMatchgroups stretchMatchgroups,  
                                bool sortMolsConfidence, bool testMode)
        {
            getXmap2Vertices(qryMap, xmap2, confidence, moleculeAlignment, stretchMatches, stretchMatchgroups, sortMolsConfidence, testMode);
            // Runs after the vertices are built, so the scaling reads the positions that the xmap2
            // load leaves on the map.
            scaleMolecules(qryMap);
        }
    }
}
