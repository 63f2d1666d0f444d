using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Models.Tests
{
    public class JsonModelTests
    {
        [Fact]
        public void ModelSavesAnchorsAndQueriesKeepingTheLongestLength()
        {
            var model = new GLModel3();
            var track = new Track { TrackId = 1 };
            model.Tracks.Add(track);
            model.AddAnchor(new GLAnchor { Id = 1, LengthInBases = 10000, CmapNumLines = 17 });
            model.AddQuery(new GLMap { Id = 11, LengthInBases = 8000 }, track);
            var file = Path.Combine(TestData.Copy(), "model.json");

            model.Save(file);

            var json = JObject.Parse(File.ReadAllText(file));
            // The longest of the anchor and query lengths wins: 10000 over 8000.
            Assert.Equal(10000, (double)json["MaxLengthInBases"]);
            Assert.Equal(GLModel3.CurrentJsonFileVersion, (float)json["Version"]);
            // Global ids follow the order of adding, not Id. The anchor gets 1 and query 11 gets
            // 2.
            Assert.Equal(1, (int)json["GLAnchors"][0]["GlobalId"]);
            Assert.Equal(17, (int)json["GLAnchors"][0]["CmapNumLines"]);
            Assert.Equal(2, (int)json["Tracks"][0]["GLQueries"][0]["GlobalId"]);
        }

        [Fact]
        public void QueryFileIsNamedByXmapHashStretchFlagsAndIds()
        {
            var dir = TestData.Copy();
            var xmap = Path.Combine(dir, "aln.xmap");
            var hash = Utility.Crypto.GetMD5HashFromFile(xmap);

            // The file name is the xmap's MD5 hash followed by the flag and id parts. With both
            // flags on it is hash + "_sm__smg_Anchor3_Query7"; with both off it is hash +
            // "_Anchor3_Query7".
            new GLLevel2Map { Id = 7 }.Serialize(xmap, StretchMatches.Off, StretchMatchgroups.Off, 3, 7, dir);
            new GLLevel2Map { Id = 7 }.Serialize(xmap, StretchMatches.On, StretchMatchgroups.On, 3, 7, dir);

            Assert.Equal(32, hash.Length);
            Assert.Equal(7, (int)JObject.Parse(File.ReadAllText(Path.Combine(dir, hash + "_sm__smg_Anchor3_Query7.json")))["Id"]);
            Assert.True(File.Exists(Path.Combine(dir, hash + "_Anchor3_Query7.json")));
        }

        [Fact]
        public void VariantAndMatchGroupRecordsSave()
        {
            var dir = TestData.Copy();

            new GLInDel { SVGlobalId = 4, Type = SVType.Deletion, GLQuad = new Quad { QuadAnchorLabel1 = 2 } }.Save(Path.Combine(dir, "indel.json"));
            new GLMatchGroup { StartMapGlobalId = 1, EndMapGlobalId = 2, GLMatchPairs = new GLMatchPairs { Starts = new[] { 0, 1 }, Ends = new[] { 1, 0 } } }.Save(Path.Combine(dir, "mg.json"));
            new GLTranslocation { SmapId = 9, StartMatchLine = new GLMatchLine { DestinationMapGlobalId = 5 } }.Save(Path.Combine(dir, "tr.json"));

            var indel = JObject.Parse(File.ReadAllText(Path.Combine(dir, "indel.json")));
            // Enums are saved as their numeric values.
            Assert.Equal((int)SVType.Deletion, (int)indel["Type"]);
            Assert.Equal(2, (int)indel["GLQuad"]["QuadAnchorLabel1"]);
            Assert.Equal(new[] { 1, 0 }, JObject.Parse(File.ReadAllText(Path.Combine(dir, "mg.json")))["GLMatchPairs"]["Ends"].ToObject<int[]>());
            Assert.Equal(5, (long)JObject.Parse(File.ReadAllText(Path.Combine(dir, "tr.json")))["StartMatchLine"]["DestinationMapGlobalId"]);
        }
    }
}
