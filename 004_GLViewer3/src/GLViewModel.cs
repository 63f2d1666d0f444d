/*
 * Wraps a QueryAnchorQueryFactory and keeps the GLModel3 it builds in Model. The load methods
 * replace Model and report whether the factory returned one. GetQueryIds and WriteAnchorJson read
 * Model, so a load must succeed before they are called. The JSON writers name their output after
 * the xmap file held by the factory's vertices factory. UpdateGLModel2QryMols refines a query's
 * level-2 data through the factory and then serializes part of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Models;
using ViewModels;

namespace GLViewer3
{
    public class GLViewModel
    {
        /// <summary>
        /// Created in the constructor; its vertices factory supplies the xmap file path and anchor
        /// ids read below.
        /// </summary>
        public QueryAnchorQueryFactory _qryAncQryFactory;
        public int SelectedAnchorId;
        /// <summary>
        /// Null until a load succeeds, and set back to null when a load fails.
        /// </summary>
        public GLModel3 Model;

        public GLViewModel()
        {
            _qryAncQryFactory = new QueryAnchorQueryFactory();
        }

        public Boolean LoadBedCMapXMap(string xmap1, int sampleId)
        {
            Model = _qryAncQryFactory.LoadBedCMapXMap(xmap1, sampleId);

            return Model != null;
        }

        public Boolean LoadXmap1(string xmap1, int anchorId, int confidence,
            int sampleId, ReloadXmap1 reloadXmap1)
        {
            // Set before loading, so it keeps the requested id even when the load returns null.
            SelectedAnchorId = anchorId;
            
            Model = _qryAncQryFactory.LoadXmap1(xmap1, anchorId, confidence, sampleId, reloadXmap1);

            return Model != null;
        }

        //return chromosome anchor ids as a list
        public List<long> GetChromosomeIds()
        {
            return _qryAncQryFactory.xmapperVerticesFactory.xmapperVerticesModel.XmapAnchorIds.ToList();
        }

        //write xmap json for JavaScript use
        public void WriteXmapJson(int sampleId, String jsonDir)
        {
            String xmap1 = _qryAncQryFactory.xmapperVerticesFactory.XmapFile;
            // Throws InvalidCastException unless the vertices factory is the multi-sample type.
            XmapperVerticesMultiSamplesFactory xmapFactory = (XmapperVerticesMultiSamplesFactory)_qryAncQryFactory.xmapperVerticesFactory;

            xmapFactory.SerializeSV(xmap1, jsonDir);

        }

        //write json for anchor file for JavaScript use
        public void WriteAnchorJson(int anchorId, String jsonDir)
        {
            String xmap1 = _qryAncQryFactory.xmapperVerticesFactory.XmapFile;
            // Keys the file name to the xmap file's content, so each xmap file and anchor pair
            // gets its own JSON file.
            String md5AnchorId = Utility.Crypto.GetMD5HashFromFile(xmap1);

            String anchorPath = System.IO.Path.Combine(jsonDir, md5AnchorId + "_anchor" + anchorId + ".json");
            Model.Save(anchorPath);
        }

        //get query ids from GLModel3 object
        public List<long> GetQueryIds()
        {
            // Reads only the first track; throws if Model is null or has no tracks.
            return Model.Tracks[0].GLQueries.Select(q => q.Id).ToList();
        }

        public void UpdateGLModel2QryMols(int anchorId, GLMap qryMap, String xmap2, float confidence, MoleculeAlignment moleculeAlignment,
            StretchMatches stretchMatches, StretchMatchgroups stretchMatchgroups, Boolean sortMolsConfidence, Boolean testMode,
            String jsonDir)
        {
            //update level-2 part of a query
            _qryAncQryFactory.UpdateQryXmap2(qryMap, xmap2, confidence, moleculeAlignment, stretchMatches, stretchMatchgroups,
                sortMolsConfidence, testMode);

            // An Id of -1 skips serialization, but the factory update above has already changed
            // qryMap.
            if (qryMap.Id == -1) return;

            //partially serialize level-2 query
            GLLevel2Map qMap = new GLLevel2Map();
            // Copies only the id, the molecules and the match groups; the lists are shared, not
            // cloned.
            qMap.Id = qryMap.Id;
            qMap.GLMolecules = qryMap.GLMolecules;
            qMap.Level2MatchGroups = qryMap.Level2MatchGroups; 

            //serialize
            qMap.Serialize(xmap2, stretchMatches, stretchMatchgroups, anchorId, qryMap.Id, jsonDir);

        }

        /// <summary>
        /// Same steps as the overload above, with the alignment and stretch settings taken from
        /// config.
        /// </summary>
        public void UpdateGLModel2QryMols(int anchorId, GLMap qryMap, String xmap2, float confidence, Config config,
           String jsonDir)
        {
            //update level-2 part of a query
            _qryAncQryFactory.UpdateQryXmap2(qryMap, xmap2, confidence, config.MoleculeAlignment, config.StretchMatches, config.StretchMatchgroups,
                config.SortMolsConfidence, config.TestMode);

            if (qryMap.Id == -1) return;

            //partially serialize level-2 query
            GLLevel2Map qMap = new GLLevel2Map();
            qMap.Id = qryMap.Id;
            qMap.GLMolecules = qryMap.GLMolecules;
            qMap.Level2MatchGroups = qryMap.Level2MatchGroups;

            //serialize
            qMap.Serialize(xmap2, config.StretchMatches, config.StretchMatchgroups, anchorId, qryMap.Id, jsonDir);

        }

    }
}
